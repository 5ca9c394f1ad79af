using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.Packet;
using System.Collections.Generic;
using System.Threading;
using System.Timers;

namespace CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Sync
{
    /// <summary>
    /// Blocking wrapper: it sends, then waits on an AutoResetEvent until the reply handler or the
    /// timeout handler stores an RD and signals.
    /// </summary>
    public class CommandGeneric_Sync<SD, RD> where SD : SendDataInterface where RD : ReceiveDataInterface, new()
    {
        private uint CommandCode; //Command code, samotný příkaz
        private ushort IDcode; //unikátní ID práve běžícího příkazu, IDCode, který je prirazen odeslané zpravě
        public CommTarget CommTarget;
        private AutoResetEvent SyncPacketReceiveWaitHandle; //Synchroni handler pro přijetí packetu
        private RD SyncReceivedData; //proměnná pro předání vlastní přijaté zprávy

        public delegate void DlgOnAsyncDataReceived(CommTarget target, RD receivedData);
        public event DlgOnAsyncDataReceived OnAsyncDataReceived;

        protected delegate void DlgOnAsyncTimeout();

        private System.Timers.Timer TimeoutTimer = new System.Timers.Timer();

        private bool PacketEventDoneFlag
        {
            get
            {
                return _PacketReceivedFlag;
            }
            set
            {
                _PacketReceivedFlag = value;
            }
        }

        private bool _PacketReceivedFlag = false;


        private object _PacketReceiveFlagLock = new object();   //zamykaní spravovani flagu zda došlo k prijeti odpovedi, nebo k timeoutu

        public CommandGeneric_Sync(uint commandId)    //konstruktor, je potřeba kvuli tomu generickému RD, aby to jeto napsano inernetove a dodelany konstruktor dle parametru
        {
            CommandCode = commandId;
        }

        ~CommandGeneric_Sync()
        {
            TimeoutTimer.Close();   //při destrukci zavrem timer
            TimeoutTimer.Dispose(); //a odstranim jej
        }

        public RD SendSync(CommTarget commTarget, SD sendData, int timeout) //posílani dat a nastavení FUNKCE Handler pro zachycení odpovědi, ten tu jde vůbec? ve vláknu pro poslání jsem myslel, že je událost vyvolána vždycky na tom vlákně, které bylo pro ně vyvoláno, to není pravda
        {
            // Adding the handler again removes only one copy later, because delegates compare by
            // target and method. Repeated calls on one instance stay balanced.
            OnAsyncDataReceived += new DlgOnAsyncDataReceived(PacketGeneric_OnAsyncDataReceived); //event pro odświezení príjmu dat
            SyncPacketReceiveWaitHandle = new AutoResetEvent(false);   //Synchroní obsluha čekání na příjem packetu

            // The flag must be reset for each call. Otherwise, after the first completion, both
            // the reply and the timeout paths return early and WaitOne never returns.
            PacketEventDoneFlag = false;    //zapínam invalidaci do událreadie cas ze vsem, 

            SendAsync(commTarget, sendData, timeout);   //prave zkrtizlý eventtt nastavený pozor a vyvolám samotnou metodu pro odeslaní dat a ocekavani odpovedi 

            // This has no timeout of its own. It relies on TimeoutTimer_Elapsed always signalling,
            // which needs a subscriber still attached when the timer fires.
            SyncPacketReceiveWaitHandle.WaitOne();  //PacketReceive Waih Handle je nastaveno false a čekám dokud nenastane reset
                                                    //blokuji vstup do handleru

            OnAsyncDataReceived -= new DlgOnAsyncDataReceived(PacketGeneric_OnAsyncDataReceived); //ukoncuji OnAsyncCallback timeou
            SyncPacketReceiveWaitHandle.Dispose();

            return SyncReceivedData;  //vrarcim přijatá data zpetce
        }


        /// <summary>
        /// Called under _PacketReceiveFlagLock from either completion path. SyncReceivedData is
        /// written before Set so the waiting thread reads the final value.
        /// </summary>
        private void PacketGeneric_OnAsyncDataReceived(CommTarget target, RD receivedData)  //handler pro asynchroní přijetí paketu od COM
        {
            SyncReceivedData = receivedData;    //zkopiruju si prijatá data
            SyncPacketReceiveWaitHandle.Set();
        }


        /// <summary>
        /// When the interface is closed or missing, nothing is sent, but the timer still starts, so
        /// SendSync returns an RD carrying ErrTimeOut after the timeout.
        /// </summary>
        protected void SendAsync(CommTarget commTarget, SD sendData, int timeout)//posílani dat a nastavení FUNKCE Handler pro zachycení odpovědi, ten tu jde vůbec? ve vláknu pro poslání jsem myslel, že je událost vyvolána vždycky na tom vlákně, které bylo pro ně vyvoláno, to není pravda
        {
            List<byte> Data = sendData.CodePacket(); //zakoduju data 
            CommTarget = commTarget; //nastavim

            if ((commTarget != null) && (commTarget.commInterface != null) && (commTarget.commInterface.IsOpen()))//pokud to existuje a je to otevřené
            {
                API_packet packet = new API_packet();
                packet.ErrorCode = 0;
                packet.Command = this.CommandCode;

                packet.Data = Data;

                IDcode = commTarget.commInterface.GetPacketID(); //vrati mi ID packetu, ktere pouziju a predpokladam ze se uz pouzilo o jednicku vys
                packet.DataIdentificator = IDcode;   //pro identifikaci odoslaného paketu

                commTarget.commInterface.OnDataPacketReceived += OnDataPacketReceived; //zaregistruju internní event handler, který bude hlídat jestli sa nepřijde odpověé na právě odelsaná data, pokud ano, odyncronní přijme zprávu které příslušjí a údaje předá, pokud je timeout reši to ta hlídací jednička a také předá eventt pokud je jinak chyba 
                commTarget.commInterface.SendPacket(commTarget, packet);  //pošlu zabalený packet, samotné posílaní probíhá ve vláknu, které se vytváří v objektu comminterface/serial comm pri založení, tak aby to probíhalo bez ohledu na hlavní vlákno
            }


            // Removed first, so repeated calls keep one Elapsed handler on the timer.
            TimeoutTimer.Elapsed -= new ElapsedEventHandler(TimeoutTimer_Elapsed);
            TimeoutTimer.Elapsed += new ElapsedEventHandler(TimeoutTimer_Elapsed);
            TimeoutTimer.AutoReset = false;  //nastavení, že to poběží jen jednou, po uplynuti casu ze zastavi
            TimeoutTimer.Interval = timeout;    //nastavení doby trvání, po ktery se spusti event
            TimeoutTimer.Start();
            TimeoutTimer.Enabled = true;    //zapnu casovač
        }

        protected void TimeoutTimer_Elapsed(object sender, ElapsedEventArgs e)     //callback timeout elapsed
        {
            lock (_PacketReceiveFlagLock)
            {
                if (PacketEventDoneFlag == true)    //pokud uz byla udalost obslehznavatelem ukoncena, pak se to odehnalo v paket event handleru a tento timeout-elapsed callback musí tichošlape skoncit
                {
                    return;
                }
                TimeoutTimer.Stop();    //zastavim timer
                // Unlike the async receiver, the flag is set before the callback, so the callback
                // may block or throw without leaving the exchange half-finished.
                PacketEventDoneFlag = true;

                // A send skipped for a null target or interface registered no handler to remove.
                if (CommTarget?.commInterface != null)
                    CommTarget.commInterface.OnDataPacketReceived -= OnDataPacketReceived; //odstranim event pro obdrzeni dat z COM - doslo k timeoutu


                RD receivedData = new RD();
                receivedData.Error = ErrorCode.ErrTimeOut;     //tohle musí poslat

                try
                {
                    OnAsyncDataReceived?.Invoke(CommTarget, receivedData);  //vratí instanci RD o které se ví, že ji má každá RD //invoke
                }
                catch
                {   //kdyby jsme posildali na zaregistrovaný a ten uz neexistoval

                }
            }
        }

        protected void OnDataPacketReceived(CommTarget target, API_packet packet)   //AsyncEvent handler K ZPRAVE, pokud mi přijde paket z COM, tak sem projde, až sem je delegát v ServiceControlu pro Udalost o prijeti packetu nastaven
        {
            if (target.Equals(CommTarget) == false)
            {
                return;
            }

            if (packet.Command != CommandCode)
            {
                return;
            }

            if (packet.DataIdentificator != IDcode)
            {
                return;
            }

            lock (_PacketReceiveFlagLock)
            {
                if (PacketEventDoneFlag == true)    //pokud již někdo akci ukoncil, pak končím
                {
                    return;
                }

                TimeoutTimer.Stop();   //zastavim timer
                target.commInterface.OnDataPacketReceived -= OnDataPacketReceived; //odstranim event handler pro comm port-to se vola v servicecontrolu v dataovem parseru packetov a obsluhne to timeout variantu
                // Set before decoding; a decoder that throws gives ErrParsingError, so the waiter
                // is still signalled.
                PacketEventDoneFlag = true;



                RD receivedData = new RD();
                if (packet.ErrorCode != 0)
                {
                    receivedData.Error = (ErrorCode)packet.ErrorCode;
                }
                else
                {
                    try
                    {
                        receivedData.DecodePacket(packet.Data);
                    }
                    catch
                    {
                        receivedData.Error = ErrorCode.ErrParsingError;
                    }
                }

                try
                {
                    OnAsyncDataReceived?.Invoke(CommTarget, receivedData);  //vratí instanci RD o které se ví, že ji má každá RD //invoke
                }
                catch
                {   //kdyby jsme posildali na zaregistrovaný a ten uz neexistoval

                }
            }
        }

    }
}

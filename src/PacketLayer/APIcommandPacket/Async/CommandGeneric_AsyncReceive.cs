using System;
using System.Timers;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.Packet;

namespace CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Async
{
    /// <summary>
    /// Waits for one reply to one sent packet, matched by target, command code and IDcode, and
    /// raises OnAsyncDataReceived exactly once: either with the decoded reply or with ErrTimeOut,
    /// whichever takes the lock first.
    /// </summary>
    public class CommandGeneric_AsyncReceive<RD>:AsyncReceiveCleanInterface where RD: ReceiveDataInterface, new()
    {
        private UInt32 CommandCode; //Command code, samotný příkaz
        public UInt16 IDcode; //unikátní ID práve běžícího příkazu, IDCode, který je prirazen odeslané zpravě
        public CommTarget CommTarget;

        public delegate void DlgOnAsyncDataReceived(CommTarget target, RD receivedData);
        public event DlgOnAsyncDataReceived OnAsyncDataReceived;

        protected delegate void DlgOnAsyncTimeout();

        /// <summary>
        /// Set to true once the reply or the timeout has been handled; checked under
        /// _PacketReceiveFlagLock so the second of the two racing paths returns without raising the
        /// event again.
        /// </summary>
        private Boolean PacketEventDoneFlag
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
        private Boolean _PacketReceivedFlag = false;

        private System.Timers.Timer TimeoutTimer = new System.Timers.Timer();
        private Object _PacketReceiveFlagLock=new Object();   //zamykaní spravovani flagu zda došlo k prijeti odpovedi, nebo k timeoutu

        public CommandGeneric_AsyncReceive(UInt32 commandCode)    //konstruktor, je potřeba kvuli tomu generickému RD, aby to jeto napsano inernetove a dodelany konstruktor dle parametru
        {
            CommandCode = commandCode;
        }

        ~CommandGeneric_AsyncReceive()
        {
            TimeoutTimer.Close();   //při destrukci zavrem timer
            TimeoutTimer.Dispose(); //a odstranim jej
        }
        /// <summary>
        /// Call only after the handler is attached to the comm interface and the packet is sent.
        /// Calling it twice on one instance adds a second Elapsed handler.
        /// </summary>
        public void StartTimeout(int timeout)
        {
            TimeoutTimer.Elapsed += new ElapsedEventHandler(TimeoutTimer_Elapsed); //elapsed event
            TimeoutTimer.AutoReset = false;  //nastavení, že to poběží jen jednou, po uplynuti casu ze zastavi
            TimeoutTimer.Interval = timeout;    //nastavení doby trvání, po ktery se spusti event
            TimeoutTimer.Start();
            TimeoutTimer.Enabled = true;    //zapnu casovač
        }


        /// <summary>
        /// Runs on a thread pool thread. If the reply already won the lock, the done flag is set
        /// and this returns without raising a second event.
        /// </summary>
        protected void TimeoutTimer_Elapsed(object sender, ElapsedEventArgs e)     //callback timeout elapsed
        {
            lock (_PacketReceiveFlagLock)
            {
                if (PacketEventDoneFlag == true)    //pokud uz byla udalost obslehznavatelem ukoncena, pak se to odehnalo v paket event handleru a tento timeout-elapsed callback musí tichošlape skoncit
                {
                    return;
                }

                TimeoutTimer.Stop();    //zastavim timer
                // Detached here so a late reply with the same id is no longer routed to this
                // instance.
                CommTarget.commInterface.OnDataPacketReceived -= OnDataPacketReceived; //odstranim event pro obdrzeni dat z COM - doslo k timeoutu


                RD receivedData = new RD();
                receivedData.Error = ErrorCode.ErrTimeOut;     //tohle musí poslat

                try
                {
                    if (OnAsyncDataReceived != null)  //nekdo se zaregistroval jako Obsluzny clen, posli mu udalost
                        OnAsyncDataReceived(CommTarget, receivedData);  //vratí instanci RD o které se ví, že ji má každá RD //invoke
                }
                catch
                {   //kdyby jsme posildali na zaregistrovaný a ten uz neexistoval

                }

                // Set only after the subscriber returns, so GetPacketEventDoneFlag reports false
                // while the callback is still running.
                PacketEventDoneFlag = true; //nastavuju až na konci, kvuli moznímu invalidním datum v eventu pokud bych to udelal hned na zacatku
            }
        }

        /// <summary>
        /// The cheap target, command and id filters run outside the lock; the lock only guards the
        /// single completion.
        /// </summary>
        public void OnDataPacketReceived(CommTarget target, API_packet packet)   //AsyncEvent handler K ZPRAVE, pokud mi přijde paket z COM, tak sem projde, až sem je delegát v ServiceControlu pro Udalost o prijeti packetu nastaven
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

                RD receivedData = new RD();
                // A non-zero device error code is passed through as the ErrorCode and the payload
                // is not decoded.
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
                    if (OnAsyncDataReceived != null)  //nekdo se zaregistroval jako Obsluzny clen, posli mu udalost
                        OnAsyncDataReceived(CommTarget, receivedData);  //vratí instanci RD o které se ví, že ji má každá RD //invoke
                }
                catch
                {   //kdyby jsme posildali na zaregistrovaný a ten uz neexistoval

                }

                PacketEventDoneFlag = true; //nastavuju až na konci, kvuli moznímu invalidním datum v eventu pokud bych to udelal hned na zacatku
            }
        }

        public bool GetPacketEventDoneFlag()
        {
            lock (_PacketReceiveFlagLock)
            {
                return PacketEventDoneFlag;
            }
        }

        /// <summary>
        /// Marks the exchange finished without raising the event, stops the timer and detaches the
        /// handler, so a timer that fires later returns at the done-flag check.
        /// </summary>
        public void PrepareToDestroyPacket()
        {
            //Systém má za to že dojde timeout, až to PacketEvent Done, tak timeout do událostí nevstupuje
            lock (_PacketReceiveFlagLock)   
            {
                PacketEventDoneFlag = true; //v případě, že by timer stoupl do elapsed přes lock test
                TimeoutTimer.Stop();
                if (CommTarget?.commInterface != null)
                    CommTarget.commInterface.OnDataPacketReceived -= OnDataPacketReceived;
            }
        }
    }
}

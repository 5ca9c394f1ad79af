using System;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.Packet;
using System.Linq;

namespace CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.PacketEvent
{
    /// <summary>
    /// Subscription to unsolicited messages: every packet from the registered target with this
    /// command code is forwarded, whatever its id, until UnregisterCommand is called.
    /// </summary>
    public class CommandGeneric_Event<RD> : CommandGeneric_Event_HandleInterface where RD : ReceiveDataInterface, new()
    {
        private UInt32 CommandCode; //Command code, samotný příkaz
        private CommTarget CommTarget;

        public delegate void DlgOnAsyncDataReceived(CommTarget target, RD receivedData);
        public event DlgOnAsyncDataReceived _OnAsyncDataReceived;

        private object _OnDataPacketReceivedLock = new object();
        /// <summary>
        /// A handler that is already in the invocation list is not added a second time, so each
        /// subscriber receives every message once.
        /// </summary>
        public event DlgOnAsyncDataReceived OnAsyncDataReceived
        {
            add
            {
                lock (_OnDataPacketReceivedLock)//protože si myslím že to by se taky mohlo ze všech stran stříčkovat, takže aby se odeslalo správně skompletované a nemíchalo se ještě v polovině jedno odeslání s druhým
                {
                    if ((_OnAsyncDataReceived == null) || (!_OnAsyncDataReceived.GetInvocationList().Contains(value)))
                    {
                        _OnAsyncDataReceived += value;  //pouze pokud neni registrovana udalost, opakovane registrace by mohla zpusobit chyby, v pripade ze se tohle volo vickrat misto one
                    }
                    else
                    {
                        return;
                    }
                }
            }

            remove
            {
                lock (_OnDataPacketReceivedLock)
                {
                    _OnAsyncDataReceived -= value;
                }
            }
        }


        protected delegate void DlgOnAsyncTimeout();






        private object _PacketReceiveFlagLock = new object();   //zamykaní spravovani flagu zda došlo k prijeti odpovedi, nebo k timeoutu

        public CommandGeneric_Event(UInt32 commandCode)    //konstruktor, je potřeba kvuli tomu generickému RD, aby to jeto napsano inernetove a dodelany konstruktor dle parametru
        {
            CommandCode = commandCode;
        }


        /// <summary>
        /// Throws NullReferenceException when no handler is registered.
        /// </summary>
        public Delegate[] GetEventInvocationList()
        {
            return  _OnAsyncDataReceived.GetInvocationList();
        }

        /// <summary>
        /// Only one target is kept. Calling this again with another target leaves the earlier
        /// subscription attached, and UnregisterCommand then removes only the handler on the
        /// current target.
        /// </summary>
        public ErrorCode RegisterCommand(CommTarget CommTarget)
        {
            try
            {
                this.CommTarget = CommTarget; //prirazuju target pro který bude event põvalán

                if (this.CommTarget.commInterface.IsOpen())
                {
                    // Removed first, so registering again does not subscribe twice.
                    this.CommTarget.commInterface.OnDataPacketReceived -= OnDataPacketReceived;
                    this.CommTarget.commInterface.OnDataPacketReceived += OnDataPacketReceived; //zaregistruju internní event handler, který bude hlídat jestli sa nepřijde odpověé na právě odelsaná data, pokud ano, odyncronní přijme zprávu které příslušjí a údaje předá, pokud je timeout reši to ta hlídací jednička a také předá eventt pokud je jinak chyba 
                    return ErrorCode.ERR_OK;
                }
                else
                {
                    return ErrorCode.ErrClosed;
                }
            }
            catch  //odchytavam pouze stav kdy je invalidni target commInterface, takže je to toto nejanáší hnus
            {
                return ErrorCode.ErrInternalFailed;
            }
        }

        public void UnregisterCommand()
        {
            CommTarget.commInterface.OnDataPacketReceived -= OnDataPacketReceived; //odstranim event handler pro comm port-to se vola v servicecontrolu v dataovem parseru packetov a obsluhne to timeout variantu
        }


        public void OnDataPacketReceived(CommTarget target, API_packet packet)   //OnDataPacketReceived, tato nepracuje s IDCode je to pouze na ramci prikazu a targetu, poda jsou libovolná je jedno jestli isou z MachineManageru
        {
            if (target.Equals(CommTarget) == false)
            {
                return; //zarizeni se zprávou neni to, na ktereho jsem cekal odpoved-koukod
            }

            if (packet.Command != CommandCode)
            {
                return; //od zarizeni pozadovana zprava neprisla
            }

            // The lock serialises decoding and delivery when packets arrive on several threads, so
            // subscribers see one message at a time.
            lock (_PacketReceiveFlagLock)
            {
                RD receivedData = new RD();
                if (packet.ErrorCode != 0)
                {
                    receivedData.Error = (ErrorCode)packet.ErrorCode;
                }
                else
                {
                    receivedData.DecodePacket(packet.Data);
                }

                try
                {
                    if (_OnAsyncDataReceived != null)  //nekdo se zaregistroval jako Obsluzny clen, posli mu udalost
                        _OnAsyncDataReceived(CommTarget, receivedData);  //vratí instanci RD o které se ví, že ji má každá RD //invoke
                }
                catch
                {   //kdyby jsme posildali na zaregistrovaný a ten uz neexistoval

                }
            }
        }


        public CommTarget GetCommTarget()
        {
            return CommTarget;
        }
    }
}

using System;
using System.Collections.Generic;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.Packet;

namespace CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Async
{
    /// <summary>
    /// Builds and sends one command packet and hands back a receiver that completes through a
    /// callback or a timeout.
    /// </summary>
    public class CommandGeneric_AsyncSend<SD, RD> where SD : SendDataInterface where RD : ReceiveDataInterface, new()
    {

        public CommTarget CommTarget; //zarizeni s kterym aktualní komunikuji

        private UInt32 CommandCode; //Command code, samotný příkaz
        private UInt16 IDcode; //unikátní ID pravě běžícího příkazu

        public CommandGeneric_AsyncSend(UInt32 commandId)    //konstruktor
        {
            CommandCode = commandId;
        }

        /// <summary>
        /// Returns null, without a callback and without starting a timer, when the target or its
        /// interface is null or the interface is not open. The payload is encoded before that
        /// check, so sendData must not be null.
        /// </summary>
        public CommandGeneric_AsyncReceive<RD> SendAsync(CommTarget commTarget, SD sendData, int timeout, CommandGeneric_AsyncReceive<RD>.DlgOnAsyncDataReceived onAsyncDataReceived)  //posílani dat a nastavení FUNKCE Handler pro zachycení odpovědi, ten tu jde vůbec? ve vláknu pro poslání jsem myslel, že je událost vyvolána vždycky na tom vlákně, které bylo pro ně vyvoláno, to není pravda
        {
            List<byte> Data = sendData.CodePacket(); //zakoduju data 
            CommTarget = commTarget; //nastavim

            if ((commTarget != null) && (commTarget.commInterface != null) && (commTarget.commInterface.IsOpen()))//pokud to existuje a je to otevřené
            {
                API_packet packet = new API_packet();
                packet.ErrorCode = 0;
                packet.Command = this.CommandCode;
                packet.Data = Data;
                // The id comes from the interface so that concurrent commands on one target get
                // different ids for reply matching.
                IDcode = commTarget.commInterface.GetPacketID(); //vrati mi ID packetu, ktere pouziju a predpokladam ze se uz pouzilo o jednicku vys
                packet.DataIdentificator = IDcode;   //pro identifikaci odoslaného paketu


                CommandGeneric_AsyncReceive<RD> PacketReceiveInstance = new CommandGeneric_AsyncReceive<RD>(CommandCode);     //vytvorim packet receive instanci, tady by m\ měl kompilátor jasně říct, jestli je tato generická instance RD ok a jestli tento generický  RD odpovídá tomuto SD
                PacketReceiveInstance.IDcode = IDcode; //nastavím mu IDcode
                PacketReceiveInstance.CommTarget = CommTarget;


                PacketReceiveInstance.OnAsyncDataReceived += onAsyncDataReceived;  //kdo se registroval jako AsyncHandler na to co se má udělat když je nějác odpoved vrací se to zde, zaregistruju ho

                // The handler is subscribed before SendPacket so that a reply arriving quickly is
                // not missed.
                commTarget.commInterface.OnDataPacketReceived += PacketReceiveInstance.OnDataPacketReceived; //zaregistruju internní event handler, který bude hlídat jestli sa nepřijde odpověé na právě odelsaná data, pokud ano, odyncronní přijme zprávu které příslušjí a údaje předá, pokud je timeout reši to ta hlídací jednička a také předá eventt pokud je jinak chyba 
                commTarget.commInterface.SendPacket(commTarget, packet);  //pošlu zabalený packet, samotné posílaní probíhá ve vláknu, které se vytváří v objektu comminterface/serial comm pri založení, tak aby to probíhalo bez ohledu na hlavní vlákno
                // The timeout starts only after sending. For example, a timeout of 500 means 500
                // ms measured from the SendPacket call.
                PacketReceiveInstance.StartTimeout(timeout);    //zapnou timeout po odeslání packetu, od teď se už čeká buď na odpověd nebo timeout atd..
                return PacketReceiveInstance;   //tato asyncronní metoda musí vrátit instanci PacketReceivera, aby jí mohla další třída jako taková volat, pokud mam někde rezervovanou proměnnou na ní, v které potřebuju zaregistrovat delegáta nebo ten IDcode z toho co nejaé předtím odešlo,a vím že nemuzu předstírat packetID z vnějšku, protože by tím packetID nemuselo souhlast
            }
            else //nejaka chyba v nastaveni spojeni bude nejspis
            {
                return null;
            }
        }

    }
}

/*
 * Declares callbacks for received DPSTP-over-UDP items and raw Ethernet data by endpoint, plus a
 * byte protocol type whose discovery value is 0xFF.
 */
using System.Net;
using CommunicationLibrary.Communication.Utils.OsUtil;
using CommunicationLibrary.Communication.MultiDeviceControl;
using CommunicationLibrary.Communication.Utils.CRC;

namespace CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel
{
    public delegate void DlgOn_DPSTPoverUDPDataReceived(ReceivedDataQueueItem receivedData);
    public delegate void DlgOnEthDataReceived(IPEndPoint endPoint, byte[] data);
    public enum DPSTP_UDP_EthernetProtocolTypes : byte
    {
        DPSTPprotocol = 0x01,
        DiscoveryOverDPSTPprotocol = 0xFF,
    }
}

using System;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using CommunicationLibrary.Communication.Utils.Variables;
using Timer = System.Timers.Timer;

namespace CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel
{
    /// <summary>
    /// Represents DPSTP (Data Packet Streaming and Transfering Protocol) packet.
    /// </summary>
    public class DPSTPpacket
    {
        /// <summary>
        /// [0x00] Sets or gets the Ethernet protocol type, base on <see cref="Eth_DPSTPoverUDP.DPSTP_EthernetProtocolType"/>
        /// </summary>
        public byte ProtocolType;
        /// <summary>
        /// [0x01] Nonspecific, can be treated specifically on user side (depends on <see cref="Eth_DPSTPoverUDP.DPSTP_EthernetProtocolType"/>).
        /// </summary>
        public byte Flag;
        /// <summary>
        /// [0x02][0x03][0x04][0x05] Sets or gets the stream ID, the packet belongs to.
        /// </summary>
        public uint DataID;
        /// <summary>
        /// [0x06][0x07] Sets or gets data payload size in bytes. It's same for all parts of data stream.
        /// </summary>
        public ushort PartSize;
        /// <summary>
        /// [0x08] Sets or gets the index of particular data part for known steam.
        /// </summary>
        public byte PartIndex;
        /// <summary>
        /// [0x09] Sets or gets total number of data parts for known data stream.
        /// </summary>
        public byte TotalParts;//Max 255
        /// <summary>
        /// [0x0A][...][...] Sets or gets data payload binary.
        /// </summary>
        public List<byte> Data = new List<byte>();
    }


    /// <summary>
    /// Represents particular stream of data parts. Proper data parts are defined by other variables of this class and represents the full data stream.
    /// </summary>
    public class DPSTPpacketStream
    {
        /// <summary>
        /// Sets or gets the endpoint address of the surce of data stream.
        /// </summary>
        public IPEndPoint endPoint;
        /// <summary>
        /// Sets or gets the data ID. Each ID determines full data stream.
        /// </summary>
        public uint DataID;
        /// <summary>
        /// Sets or gets the size of data payload.
        /// </summary>
        public ushort PartSize;
        /// <summary>
        /// Sets or gets the total parts for particular data stream.
        /// </summary>
        public byte TotalParts;
        /// <summary>
        /// Sets or gets the array of received data part.
        /// </summary>
        public List<byte>[] DataParts;
        private bool _PacketReceivedFlag;
        private bool _ReadyToDestroyByCleaner;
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

        private Timer TimeoutTimer = new Timer();
        private object _PacketReceiveFlagLock = new object();

        /// <summary>
        /// <code>Constructor</code> - creates an instance of <see cref="DPSTPpacketStream"/>.
        /// </summary>
        /// <param name="endPoint">Source endpoint.</param>
        /// <param name="DataID">Stream belonging data ID.</param>
        /// <param name="PartSize">Data payload size.</param>
        /// <param name="TotalParts">Total parts of full data stream. </param>
        /// <param name="timeout"></param>
        public DPSTPpacketStream(IPEndPoint endPoint, uint DataID, ushort PartSize, byte TotalParts, int timeout)
        {
            this.endPoint = endPoint;
            this.DataID = DataID;
            this.PartSize = PartSize;
            this.TotalParts = TotalParts;
            // Each slot stays null until its part arrives, and a null slot means missing. A
            // TotalParts of 0 gives an empty array that counts as complete at once.
            DataParts = new List<byte>[TotalParts];
            for (int i = 0; i < DataParts.Length; i++)
            {
                DataParts[i] = null;
            }
            TimeoutTimer.Elapsed += TimeoutTimer_Elapsed;
            TimeoutTimer.AutoReset = false;
            TimeoutTimer.Interval = timeout;
            TimeoutTimer.Start();
            TimeoutTimer.Enabled = true;
        }

        /// <summary>
        /// A stream still incomplete after the timeout becomes eligible for the cleaner. The shared
        /// flag ensures that only one of timeout and completion takes effect.
        /// </summary>
        private void TimeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_PacketReceiveFlagLock)
            {
                if (PacketEventDoneFlag)
                {
                    return;
                }
                TimeoutTimer.Stop();
                PacketEventDoneFlag = true;
                _ReadyToDestroyByCleaner = true;
            }
        }

        /// <summary>
        /// Stops stream <see cref="Timer"/> and stream will be ready to destroy by it's containg object object.
        /// </summary>
        public void PacketTimeoutStop()
        {
            lock (_PacketReceiveFlagLock)
            {
                if (PacketEventDoneFlag)
                {
                    return;
                }
                TimeoutTimer.Stop();
                PacketEventDoneFlag = true;
            }
        }

        /// <summary>
        /// Returns true if stream <see cref="Timer"/> has elapse, otherwice returns false.
        /// </summary>
        /// <returns></returns>
        public bool ReadyToDestroyByCleaner()
        {
            lock (_PacketReceiveFlagLock)
            {
                return _ReadyToDestroyByCleaner;
            }
        }

        /// <summary>
        /// Checks if this stream ID has same parameters as given parastreaters. If true, then data part belongs to this stream, otherwice returns false.
        /// </summary>
        /// <param name="endPoint">Source endpoint.</param>
        /// <param name="DataID">Stream belonging data ID.</param>
        /// <returns></returns>
        public bool CheckStreamID(IPEndPoint endPoint, uint DataID)
        {
            if (this.endPoint.Equals(endPoint) && this.DataID == DataID)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if this stream settings has same parameters as given parastreaters. If true, then data part belongs to this stream, otherwice returns false.
        /// </summary>
        /// <param name="PartSize">Data payload size.</param>
        /// <param name="partIndex">Index of data part.</param>
        /// <param name="TotalParts">Total parts of full data stream. </param>
        /// <param name="dataBytesCount">Number of received data in particular stream.</param>
        /// <returns></returns>
        public bool CheckStreamSettings(ushort PartSize, byte partIndex, byte TotalParts, int dataBytesCount)
        {
            // A part is accepted only if its index is below TotalParts. Full parts must be exactly
            // PartSize long, and the last part may be shorter but never longer.
            if (this.PartSize == PartSize && partIndex < this.TotalParts && this.TotalParts == TotalParts)
            {
                if (partIndex + 1 == this.TotalParts && dataBytesCount <= this.PartSize)//last part
                {
                    return true;
                }
                else if (dataBytesCount == this.PartSize)//otherwice
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Checks if all data parts are collected and if full data stream is collected and ready to return.
        /// </summary>
        /// <returns></returns>
        public bool CheckStreamComplete()
        {
            bool result = true;
            foreach (var item in DataParts)
            {
                if (item == null)
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns full data stream.
        /// </summary>
        /// <returns></returns>
        public List<byte> GetTotalPacket()
        {
            // The result is null while any part is missing. Otherwise the parts are concatenated
            // in index order.
            List<byte> result = new List<byte>();
            foreach (var item in DataParts)
            {
                if (item == null)
                {
                    return null;
                }
                result.AddRange(item);
            }
            return result;
        }
    }

    /// <summary>
    /// Represents item wich contains received data from <see cref="Eth_DPSTPoverUDP"/>.
    /// </summary>
    public class ReceivedDataQueueItem
    {
        /// <summary>
        /// Sets or gets the flag indicates if thread can be aborted on this item.
        /// </summary>
        public bool ReceivingThreadAbort;
        /// <summary>
        /// Sets or gets the received data.
        /// </summary>
        public List<byte> data;
        /// <summary>
        /// Sets or gets the source endpoint.
        /// </summary>
        public IPEndPoint endPoint;
        /// <summary>
        /// Sets or gets the data ID.
        /// </summary>
        public uint DataID;

        /// <summary>
        /// <code>Constructor</code> - creates an instance of <see cref="ReceivedDataQueueItem"/>.
        /// </summary>
        /// <param name="data">Received data.</param>
        /// <param name="endPoint">Source endpoint.</param>
        /// <param name="DataID">Data ID.</param>
        public ReceivedDataQueueItem(List<byte> data, IPEndPoint endPoint, UInt32 DataID)
        {
            this.data = data;
            this.endPoint = endPoint;
            this.DataID = DataID;
        }
    }
    /// <summary>
    /// Represents high level API control over UDP.
    /// </summary>
    public class Eth_DPSTPoverUDP
    {
        private const int EthernetProtocolTypePosition = 0;
        private const int EthernetFlagPosition = 1;
        private const int EthernetDataIdPosition = 2;
        private const int EthernetPartSizePosition = 6;
        private const int EthernetPartPosition = 8;
        private const int EthernetPartsPosition = 9;
        private const int EthernetDataPosition = 10;

        private const int DPSTP_EthernetHeaderSize = 10;

        /// <summary>
        /// Default data payload per single UDP datagram - the maximum transmission unit.
        /// </summary>
        public const int DPSTPdefaultMaxDataPayload = 538; // 512+26

        private EthUDPraw _EthUDPraw;
        private Thread ReceivingDataThread;
        private bool ReceivingThreadRun;
        private int ReceiveTimeout_ms = 5000;
        private int CleanerRunPeriod_ms = 500;
        private object dPSTPsendLock = new object();
        /// <summary>
        /// The starting DataID is random, so that IDs from successive runs are unlikely to collide
        /// at a receiver.
        /// </summary>
        private uint DPSTP_ethernetDataId = (uint)new Random(DateTime.Now.Millisecond).Next();
        private object DPSTP_ethernetDataIdLock = new object();
        private object dPSTPpacketStreamsLock = new object();
        private List<DPSTPpacketStream> dPSTPpacketStreams = new List<DPSTPpacketStream>();
        /// <summary>
        /// Sets or gets the Ethernet protocol type.
        /// </summary>
        public byte DPSTP_EthernetProtocolType = (byte)DPSTP_UDP_EthernetProtocolTypes.DPSTPprotocol;
        private Timer CleanerTimer = new Timer();
        private Queue<ReceivedDataQueueItem> ReceivedDataQueue = new Queue<ReceivedDataQueueItem>();
        private object ReceivedDataQueueLock = new object();
        private AutoResetEvent ReadThreadWaitHandle = new AutoResetEvent(false);
        private object StartStopLocker = new object();
        /// <summary>
        /// <code>Constructor</code> - creates an instance of <see cref="Eth_DPSTPoverUDP"/>.
        /// </summary>
        public Eth_DPSTPoverUDP()
        {
            _EthUDPraw = new EthUDPraw();
            _EthUDPraw.OnEthDataReceived += _EthUDPraw_OnEthDataReceived;
        }
        private void PacketStreamCleanerStart()
        {
            CleanerTimer.Elapsed += CleanerTimer_Elapsed;
            CleanerTimer.AutoReset = true;
            CleanerTimer.Interval = CleanerRunPeriod_ms;
            CleanerTimer.Start();
            CleanerTimer.Enabled = true;
        }

        private void PacketStreamCleanerStop()
        {
            CleanerTimer.Stop();
            CleanerTimer.Elapsed -= CleanerTimer_Elapsed;
            CleanerTimer.Enabled = false;
        }


        private void CleanerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (dPSTPpacketStreamsLock)
            {
                // Iterating backwards lets RemoveAt run without skipping entries. Only streams
                // whose timeout fired are removed, since completed ones are already taken out on
                // receipt.
                for (int i = dPSTPpacketStreams.Count - 1; i >= 0; i--)
                {
                    if (dPSTPpacketStreams[i].ReadyToDestroyByCleaner())
                    {
                        dPSTPpacketStreams.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Open socket for UDP communication.
        /// </summary>
        /// <param name="localIP"></param>
        /// <param name="localPort"></param>
        /// <returns></returns>
        public bool Open(IPAddress localIP, int localPort)
        {
            bool result = _EthUDPraw.OpenSocket(localIP, localPort);
            lock (dPSTPpacketStreamsLock)
            {
                // Streams left from an earlier session are discarded, even when opening fails.
                dPSTPpacketStreams = new List<DPSTPpacketStream>();
            }
            if (result)
            {
                PacketStreamCleanerStart();
                ReceivingThreadStart();
            }
            return result;
        }

        /// <summary>
        /// Returns true if software socket is open, flase otherwice.
        /// </summary>
        /// <returns></returns>
        public bool IsOpen()
        {
            return _EthUDPraw.IsOpen();
        }

        /// <summary>
        /// Closes the opened UDP socket.
        /// </summary>
        public void Close()
        {
            // The socket is closed first so that no new parts arrive while pending streams are
            // stopped and dropped.
            _EthUDPraw.CloseSocket();
            lock (dPSTPpacketStreamsLock)
            {
                for (int i = dPSTPpacketStreams.Count - 1; i >= 0; i--)
                {
                    dPSTPpacketStreams[i].PacketTimeoutStop();
                    dPSTPpacketStreams.RemoveAt(i);
                }
            }
            PacketStreamCleanerStop();
            ReceivingThreadStop();
        }

        /// <summary>
        /// Event fired when <see cref="Eth_DPSTPoverUDP"/> received data.
        /// </summary>
        public event DlgOn_DPSTPoverUDPDataReceived On_DPSTPoverUDPDataReceived;


        private void ReceivingThreadStart()
        {
            lock (StartStopLocker)
            {
                if (ReceivingThreadRun)
                {
                    return;
                }
                lock (ReceivedDataQueueLock)
                {
                    ReceivedDataQueue.Clear();
                }
                // A fresh wait handle ensures that a Set left over from an earlier stop cannot
                // release the next stop early.
                ReadThreadWaitHandle = new AutoResetEvent(false);
                ReceivingThreadRun = true;
                ReceivingDataThread = new Thread(ReceivingThreadDataProcessing)
                {
                    IsBackground = true//to support closing of applicatin when close butoon is pressed
                };
                ReceivingDataThread.Start();
            }
        }

        private void ReceivingThreadStop()
        {
            lock (StartStopLocker)
            {
                if (!ReceivingThreadRun)
                {
                    return;
                }             
                ReceivedDataQueueItem itemAbort = new ReceivedDataQueueItem(new List<byte>(), null, 0)
                {
                    ReceivingThreadAbort = true
                };
                lock (ReceivedDataQueueLock)
                {
                    ReceivedDataQueue.Enqueue(itemAbort);
                }
                // This blocks until the processing thread has drained up to the sentinel and
                // exited, so no handler is still running once Close returns.
                ReadThreadWaitHandle.WaitOne();
                ReceivingThreadRun = false;
            }
        }

        private void ReceivingThreadDataProcessing()
        {
            bool wait = false;
            while (true)
            {
                ReceivedDataQueueItem rec = null;
                if (wait)
                {
                    Thread.Sleep(1);
                }
                lock (ReceivedDataQueueLock)
                {
                    if (ReceivedDataQueue.Count > 0)
                    {
                        rec = ReceivedDataQueue.Dequeue();
                        wait = false;
                    }
                    else
                    {
                        wait = true;
                        continue;
                    }

                    // The abort item is the sentinel queued by ReceivingThreadStop. Any items
                    // still queued behind it are discarded, and the stopping thread is released
                    // only after the loop exits.
                    if (rec != null && rec.ReceivingThreadAbort)
                    {
                        ReceivedDataQueue.Clear();
                        break;
                    }
                }
                // Handlers run on this background thread, outside the queue lock, so slow handlers
                // delay later messages but never block the receive path.
                On_DPSTPoverUDPDataReceived?.Invoke(rec);
            }
            ReadThreadWaitHandle.Set();
        }

        private void _EthUDPraw_OnEthDataReceived(IPEndPoint endPoint, Byte[] data)
        {
            DPSTPpacket node = GetDPSTPpacketFrombyteList(data.ToList());
            if (node == null)
            {
                return;
            }
            // Only packets with this instance's protocol type and flag 0 are reassembled.
            // Everything else is ignored.
            if (node.ProtocolType == DPSTP_EthernetProtocolType && node.Flag == 0)
            {
                DPSTPpacketStream dPSTPpacketStream = null;
                lock (dPSTPpacketStreamsLock)
                {
                    int i = 0;
                    for (; i < dPSTPpacketStreams.Count; i++)
                    {
                        if (dPSTPpacketStreams[i].CheckStreamID(endPoint, node.DataID))
                        {
                            dPSTPpacketStream = dPSTPpacketStreams[i];
                            break;
                        }
                    }
                    if (dPSTPpacketStream == null)
                    {
                        // The stream is created before validation so that a single-part message
                        // can be assembled without being listed. It is kept in the list only when
                        // more parts are expected.
                        dPSTPpacketStream = new DPSTPpacketStream(endPoint, node.DataID, node.PartSize, node.TotalParts, ReceiveTimeout_ms);
                        // Setting i to -1 marks the stream as not in the list, so completion must
                        // not call RemoveAt on it.
                        i = -1;
                        if (node.TotalParts > 1)
                        {
                            dPSTPpacketStreams.Add(dPSTPpacketStream);
                        }
                    }
                    // A part that disagrees with the stream's part size or part count, or has the
                    // wrong length, is dropped silently. A duplicate valid part simply overwrites
                    // the earlier copy.
                    if (dPSTPpacketStream.CheckStreamSettings(node.PartSize, node.PartIndex, node.TotalParts, node.Data.Count))
                    {
                        dPSTPpacketStream.DataParts[node.PartIndex] = node.Data;
                        if (dPSTPpacketStream.CheckStreamComplete())
                        {
                            // Stopping the timeout first keeps the timer from later flagging a
                            // stream that has already been delivered.
                            dPSTPpacketStream.PacketTimeoutStop();
                            List<byte> totalPacket = dPSTPpacketStream.GetTotalPacket();
                            if (i >= 0)
                            {
                                dPSTPpacketStreams.RemoveAt(i);
                            }
                            if (totalPacket != null)
                            {
                                lock (ReceivedDataQueueLock)
                                {
                                    ReceivedDataQueue.Enqueue(
                                        new ReceivedDataQueueItem(totalPacket, endPoint, node.DataID));
                                }
                            }
                        }
                    }
                }
            }
        }

        private DPSTPpacket GetDPSTPpacketFrombyteList(List<byte> data)
        {
            DPSTPpacket node = null;
            try
            {
                node = new DPSTPpacket();
                node.ProtocolType = data[EthernetProtocolTypePosition];
                node.Flag = data[EthernetFlagPosition];
                node.DataID = GetVariable.GetUint32(data, EthernetDataIdPosition);
                node.PartSize = GetVariable.GetUint16(data, EthernetPartSizePosition);
                node.PartIndex = data[EthernetPartPosition];
                node.TotalParts = data[EthernetPartsPosition];
                // The header is 10 bytes, and whatever follows is payload. A datagram shorter than
                // the header throws on indexing and is discarded by returning null.
                data.RemoveRange(0, DPSTP_EthernetHeaderSize);
                node.Data.AddRange(data);
            }
            catch
            {
                return null;
            }
            return node;
        }

        /// <summary>
        /// Sends data through previosly open UDP port to target target IP endpoint.
        /// </summary>
        /// <param name="targetIP">Tarte IP.</param>
        /// <param name="targetPort">Target port.</param>
        /// <param name="data">Data to be send.</param>
        /// <param name="MaxUDPDataPayload">Size of UDP payload - maximum transmission unit.</param>
        /// <returns></returns>
        public bool Send(IPAddress targetIP, int targetPort, byte[] data, int MaxUDPDataPayload)
        {
            int toBeSend = 0;
            List<List<byte>> tempData = new List<List<byte>>();
            uint tempDataID;
            lock (DPSTP_ethernetDataIdLock)
            {
                // Each message takes a fresh DataID under the lock, so concurrent senders never
                // share an ID. The uint wraps silently after reaching its maximum.
                tempDataID = DPSTP_ethernetDataId++;
            }
            // This is the ceiling of data.Length / MaxUDPDataPayload. Empty data still yields one
            // packet, so an empty message is sent with just a header.
            int totalPackets = (data.Length / MaxUDPDataPayload) + ((data.Length % MaxUDPDataPayload) > 0 ? 1 : 0);
            if (totalPackets == 0)
            {
                totalPackets++;
            }
            // PartIndex and TotalParts are single bytes on the wire, so a message needing more
            // than 255 parts is refused before anything is sent.
            if (totalPackets > 255)
            {
                return false;
            }
            for (Byte i = 0; i < totalPackets; i++)
            {
                List<byte> tempMsg = new List<byte>(MaxUDPDataPayload + DPSTP_EthernetHeaderSize);
                // Every part but the last carries MaxUDPDataPayload bytes, and the last takes the
                // remainder. For example, 1200 bytes at 538 give 3 parts of 538, 538 and 124, and
                // 0 bytes give one part of 0.
                int packetSize = (i + 1 >= totalPackets) ? data.Length - (i * MaxUDPDataPayload) : MaxUDPDataPayload;
                int data_array_pos = (i * MaxUDPDataPayload);
                // The header's part size is the actual length only for a lone short part.
                // Otherwise it is MaxUDPDataPayload, because the receiver requires every part of a
                // stream to declare the same part size.
                if (totalPackets == 1 && packetSize < MaxUDPDataPayload)
                {
                    List<byte> tempHeader = CreateDPSTPheader(0, tempDataID, (ushort)(packetSize), i, (byte)totalPackets);
                    tempMsg.AddRange(tempHeader);
                }
                else
                {
                    List<byte> tempHeader = CreateDPSTPheader(0, tempDataID, (ushort)MaxUDPDataPayload, i, (byte)totalPackets);
                    tempMsg.AddRange(tempHeader);
                }
                for (int j = 0; j < packetSize; j++)
                {
                    tempMsg.Add(data[data_array_pos + j]);
                }
                toBeSend += tempMsg.Count;
                tempData.Add(tempMsg);
            }
            int actualSend = 0;
            // Holding the send lock keeps the parts of one message from interleaving with parts of
            // a concurrent Send on the same socket.
            lock (dPSTPsendLock)
            {
                foreach (var item in tempData)
                {
                    actualSend += _EthUDPraw.Send(targetIP, targetPort, item.ToArray());
                }
            }
            // This compares the byte counts summed over all datagrams, headers included. A short
            // send on any part makes the whole call return false, even though the earlier parts
            // may already have left.
            if (actualSend != toBeSend)
            {
                return false;
            }
            return true;
        }

        private List<byte> CreateDPSTPheader(byte flag, uint dataID, ushort partSize, byte partIndex, byte totalParts)
        {
            List<byte> header = new List<byte>();
            header.Add(DPSTP_EthernetProtocolType);
            header.Add(flag);
            PutVariable.PutUint32(ref header, dataID);
            PutVariable.PutUint16(ref header, partSize);
            header.Add(partIndex);
            header.Add(totalParts);
            return header;
        }

        /// <summary>
        /// Works only if no port is previosly open - does not check redundancy with same protocol. The only difference that array index starts from 0.
        /// </summary>
        /// <param name="startingPort"></param>
        /// <returns></returns>
        public static int GetAvailablePort(int startingPort)
        {
            return EthUDPraw.GetAvailablePort(startingPort);
        }
    }
}

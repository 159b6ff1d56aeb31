using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using NetworkAddresses;
using NMTopUsers;

namespace NMCaptureData
{
    /// <summary>
    /// Forward counts a frame as sent by the element, Reverse as received.
    /// </summary>
    public enum Direction
    {
        Forward,
        Reverse
    }

    public static class CalcThroughput
    {
        private const double TicksPerSecond = 10000000.0;

        /// <summary>
        /// Bits per second over an elapsed time in 100 ns ticks; 0 when no time elapsed.
        /// </summary>
        public static double Throughput(UInt64 bytes, UInt64 elapsed)
        {
            if (elapsed == 0)
            {
                return 0.0;
            }
            return bytes * NetworkMonitorData.BitsPerByte * TicksPerSecond / elapsed;
        }
    }

    /// <summary>
    /// The traffic of one address (Cumulative mode) or of one address pair (Bidirectional mode), with the
    /// IP addresses or pairs behind it as sub-elements.
    /// </summary>
    public class NetworkElement
    {
        private readonly Address fromAddress;
        private readonly Address toAddress;

        public NetworkElement(Address address, Direction direction, UInt32 frameLength, UInt64 frameTimeStamp)
            : this(address, null, direction, frameLength, frameTimeStamp)
        {
        }

        public NetworkElement(Address from, Address to, Direction direction, UInt32 frameLength, UInt64 frameTimeStamp)
        {
            fromAddress = from;
            toAddress = to;
            SubNetworkElements = new List<NetworkElement>();
            SentStartTime = frameTimeStamp;
            ReceiveEndTime = frameTimeStamp;
            AddFrame(direction, frameLength, frameTimeStamp);
        }

        public UInt32 SentBytes { get; private set; }

        public UInt32 RecvBytes { get; private set; }

        public UInt32 SentFrames { get; private set; }

        public UInt32 RecvFrames { get; private set; }

        public UInt32 TotalBytes
        {
            get { return SentBytes + RecvBytes; }
        }

        /// <summary>
        /// The time of the element's first frame, sent or received.
        /// </summary>
        public UInt64 SentStartTime { get; private set; }

        /// <summary>
        /// The time of the element's last frame, sent or received.
        /// </summary>
        public UInt64 ReceiveEndTime { get; private set; }

        public List<NetworkElement> SubNetworkElements { get; private set; }

        public void AddFrame(Direction direction, UInt32 frameLength, UInt64 frameTimeStamp)
        {
            if (direction == Direction.Forward)
            {
                SentBytes += frameLength;
                SentFrames++;
            }
            else
            {
                RecvBytes += frameLength;
                RecvFrames++;
            }
            SentStartTime = Math.Min(SentStartTime, frameTimeStamp);
            ReceiveEndTime = Math.Max(ReceiveEndTime, frameTimeStamp);
        }

        public bool MatchFromAddress(Address address)
        {
            return fromAddress.Equals(address);
        }

        public bool MatchToAddress(Address address)
        {
            return toAddress != null && toAddress.Equals(address);
        }

        public NetworkElement FindNetworkElementByIP(Address address)
        {
            return SubNetworkElements.Find(e => e.MatchFromAddress(address));
        }

        public void AddNetworkElementIP(Address address, Direction direction, UInt32 frameLength, UInt64 frameTimeStamp)
        {
            SubNetworkElements.Add(new NetworkElement(address, direction, frameLength, frameTimeStamp));
        }

        public NetworkElement FindNetworkElementByIPPair(Address from, Address to)
        {
            return SubNetworkElements.Find(e => e.MatchFromAddress(from) && e.MatchToAddress(to));
        }

        public bool IsEthernetAddress()
        {
            return fromAddress is MachineAddress;
        }

        public bool IsIPv4Address()
        {
            return fromAddress is IPv4Address;
        }

        public bool IsIPv6Address()
        {
            return fromAddress is IPv6Address;
        }

        public string DisplayAddress(TopUsers.OperationMode mode)
        {
            if (mode == TopUsers.OperationMode.Bidirectional)
            {
                return fromAddress.Display + " <-> " + toAddress.Display;
            }
            return fromAddress.Display;
        }

        /// <summary>
        /// The 15 grid columns of this element; the percentage columns are left at 0 for FillGrid.
        /// </summary>
        public object[] GetRow(TopUsers.OperationMode mode, UInt32 entryNum, bool tree)
        {
            UInt64 elapsedTime = ReceiveEndTime - SentStartTime;
            string address = tree ? "    " + DisplayAddress(mode) : DisplayAddress(mode);
            return new object[]
            {
                entryNum.ToString(CultureInfo.CurrentCulture), address, TotalBytes, 0.0, SentFrames + RecvFrames,
                SentBytes, 0.0, SentFrames, CalcThroughput.Throughput(SentBytes, elapsedTime),
                RecvBytes, 0.0, RecvFrames, CalcThroughput.Throughput(RecvBytes, elapsedTime),
                elapsedTime, (UInt32)SubNetworkElements.Count
            };
        }

        /// <summary>
        /// One line: address, total bytes, total frames, sent bytes, sent frames, received bytes, received frames.
        /// </summary>
        public void DumpRow(TextWriter writer, TopUsers.OperationMode mode)
        {
            writer.WriteLine(String.Join(",", DisplayAddress(mode), TotalBytes, SentFrames + RecvFrames,
                SentBytes, SentFrames, RecvBytes, RecvFrames));
        }
    }
}

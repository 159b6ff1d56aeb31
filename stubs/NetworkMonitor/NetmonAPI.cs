// Stand-in for the Network Monitor capture engine (NmApi.dll and its managed wrapper NetmonAPI), which is
// Windows-only and served by no registry. It holds only the members that NMTopUsers calls: it reads libpcap
// capture files (Ethernet or raw 802.11), hands the dissection of each frame to PacketDotNet, and knows the
// ten address fields the program adds and a plain subset of the filter language.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using PacketDotNet;
using PacketDotNet.Ieee80211;
using PacketDotNet.Utils;

namespace Microsoft.NetworkMonitor
{
    public delegate void ParserCallbackDelegate(IntPtr callerContext, UInt32 statusCode, string description, NmCallbackMsgType type);

    public enum NmCallbackMsgType { Error, Information }

    public enum NmNplParserLoadingOption { NmAppendRegisteredNplSets }

    public enum NmConversationConfigOption { None }

    public enum NmFrameParserOptimizeOption { ParserOptimizeNone }

    [Flags]
    public enum NmFrameParsingOption { FieldDisplayStringRequired = 1, UseFrameNumberParameter = 2 }

    public static class NetmonAPI
    {
        private const uint ErrorFileNotFound = 2;
        private const uint ErrorInvalidHandle = 6;
        private const uint ErrorInvalidData = 13;
        private const uint ErrorInvalidParameter = 87;
        private const uint ErrorInsufficientBuffer = 122;
        private const uint ErrorNotFound = 1168;

        private const uint PcapMicroseconds = 0xa1b2c3d4;
        private const uint PcapNanoseconds = 0xa1b23c4d;
        private const UInt64 UnixEpochFileTime = 116444736000000000;

        private static readonly string[] knownFields =
        {
            "ethernet.SourceAddress", "ethernet.DestinationAddress",
            "ipv4.SourceAddress", "ipv4.DestinationAddress",
            "ipv6.SourceAddress", "ipv6.DestinationAddress",
            "WiFi.Data.APToClient.SA", "WiFi.Data.APToClient.DA",
            "WiFi.Data.ClientToAP.SA", "WiFi.Data.ClientToAP.DA"
        };
        private static readonly string[] knownProtocols = { "ethernet", "wifi", "arp", "ipv4", "ipv6", "tcp", "udp" };

        // Handles are keys into this table; the caller's finalizer may close them from another thread.
        private static readonly Dictionary<IntPtr, object> handles = new Dictionary<IntPtr, object>();
        private static int lastHandle;

        private class Configuration
        {
            public ParserCallbackDelegate Callback;
            public IntPtr CallerContext;
            public List<string> Fields = new List<string>();
            public List<List<List<Term>>> Filters = new List<List<List<Term>>>();
        }

        // A protocol name (Value null), or a field that must hold Value.
        private class Term
        {
            public string Name;
            public byte[] Value;
        }

        private class RawFrame
        {
            public LinkLayers LinkType;
            public byte[] Data;
            public UInt64 TimeStamp;
        }

        private class ParsedFrame
        {
            public Configuration Configuration;
            public UInt64 TimeStamp;
            public Dictionary<string, byte[]> Fields = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            public HashSet<string> Protocols = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        public static uint NmLoadNplParser(string nplProjectFile, NmNplParserLoadingOption option, ParserCallbackDelegate callbackFunction, IntPtr callerContext, out IntPtr nplParser)
        {
            // The project file and loading option are ignored and no parser is built: the handle
            // wraps an empty object and the callback gets one fixed message. The real
            // NmLoadNplParser builds parsers from the NPL sets.
            nplParser = Open(new object());
            callbackFunction(callerContext, 0, "Loaded the registered NPL parser sets.", NmCallbackMsgType.Information);
            return 0;
        }

        public static uint NmCreateFrameParserConfiguration(IntPtr nplParser, ParserCallbackDelegate callbackFunction, IntPtr callerContext, out IntPtr frameParserConfiguration)
        {
            frameParserConfiguration = IntPtr.Zero;
            if (Get<object>(nplParser) == null)
            {
                return ErrorInvalidHandle;
            }
            frameParserConfiguration = Open(new Configuration { Callback = callbackFunction, CallerContext = callerContext });
            return 0;
        }

        public static uint NmConfigConversation(IntPtr frameParserConfiguration, NmConversationConfigOption option, bool enableConversation)
        {
            // Only the handle is checked, and option and enableConversation are ignored. The real
            // NmConfigConversation switches conversation tracking on or off for frames parsed with
            // this configuration.
            return Get<Configuration>(frameParserConfiguration) == null ? ErrorInvalidHandle : 0;
        }

        /// <summary>
        /// Takes protocol names (ethernet, wifi, arp, ipv4, ipv6, tcp, udp) and FIELD == VALUE terms on the known
        /// fields, joined by AND (&&) and OR (||); AND binds closer. Anything else is reported as an Error.
        /// </summary>
        public static uint NmAddFilter(IntPtr frameParserConfiguration, string filterString, out UInt32 filterId)
        {
            filterId = 0;
            Configuration configuration = Get<Configuration>(frameParserConfiguration);
            if (configuration == null)
            {
                return ErrorInvalidHandle;
            }

            List<List<Term>> filter = Regex.Split(filterString, @"\s+OR\s+|\|\|", RegexOptions.IgnoreCase)
                .Select(group => Regex.Split(group, @"\s+AND\s+|&&", RegexOptions.IgnoreCase).Select(ParseTerm).ToList())
                .ToList();
            if (filter.Any(group => group.Contains(null)))
            {
                configuration.Callback(configuration.CallerContext, ErrorInvalidParameter, "Filter syntax error: " + filterString, NmCallbackMsgType.Error);
                return ErrorInvalidParameter;
            }

            configuration.Filters.Add(filter);
            filterId = (UInt32)(configuration.Filters.Count - 1);
            return 0;
        }

        public static uint NmAddField(IntPtr frameParserConfiguration, string fieldString, out UInt32 fieldId)
        {
            fieldId = 0;
            Configuration configuration = Get<Configuration>(frameParserConfiguration);
            string field = knownFields.FirstOrDefault(f => String.Equals(f, fieldString, StringComparison.OrdinalIgnoreCase));
            if (configuration == null || field == null)
            {
                return configuration == null ? ErrorInvalidHandle : ErrorNotFound;
            }

            configuration.Fields.Add(field);
            fieldId = (UInt32)(configuration.Fields.Count - 1);
            return 0;
        }

        public static uint NmCreateFrameParser(IntPtr frameParserConfiguration, out IntPtr frameParser, NmFrameParserOptimizeOption optimizeOption)
        {
            Configuration configuration = Get<Configuration>(frameParserConfiguration);
            frameParser = configuration == null ? IntPtr.Zero : Open(configuration);
            return configuration == null ? ErrorInvalidHandle : 0;
        }

        /// <summary>
        /// Reads a classic libpcap file, in either byte order, with micro- or nanosecond time stamps.
        /// </summary>
        public static uint NmOpenCaptureFile(string fileName, out IntPtr captureFile)
        {
            captureFile = IntPtr.Zero;
            if (!File.Exists(fileName))
            {
                return ErrorFileNotFound;
            }

            byte[] bytes = File.ReadAllBytes(fileName);
            if (bytes.Length < 24)
            {
                return ErrorInvalidData;
            }
            uint magic = BitConverter.ToUInt32(bytes, 0);
            bool swapped = Swap(magic) == PcapMicroseconds || Swap(magic) == PcapNanoseconds;
            magic = ReadUInt32(bytes, 0, swapped);
            LinkLayers linkType = (LinkLayers)(ReadUInt32(bytes, 20, swapped) & 0xffff);
            if ((magic != PcapMicroseconds && magic != PcapNanoseconds) ||
                (linkType != LinkLayers.Ethernet && linkType != LinkLayers.Ieee80211))
            {
                return ErrorInvalidData;
            }

            List<RawFrame> frames = new List<RawFrame>();
            for (long offset = 24; offset < bytes.Length; )
            {
                if (offset + 16 > bytes.Length)
                {
                    return ErrorInvalidData;
                }
                uint length = ReadUInt32(bytes, (int)offset + 8, swapped);
                if (offset + 16 + length > bytes.Length)
                {
                    return ErrorInvalidData;
                }
                UInt64 seconds = ReadUInt32(bytes, (int)offset, swapped);
                UInt64 fraction = ReadUInt32(bytes, (int)offset + 4, swapped);
                byte[] data = new byte[length];
                Array.Copy(bytes, offset + 16, data, 0, data.Length);
                frames.Add(new RawFrame
                {
                    LinkType = linkType,
                    Data = data,
                    TimeStamp = UnixEpochFileTime + seconds * 10000000 + (magic == PcapNanoseconds ? fraction / 100 : fraction * 10)
                });
                offset += 16 + data.Length;
            }

            captureFile = Open(frames);
            return 0;
        }

        public static uint NmGetFrameCount(IntPtr captureFile, out UInt32 frameCount)
        {
            List<RawFrame> frames = Get<List<RawFrame>>(captureFile);
            frameCount = frames == null ? 0 : (UInt32)frames.Count;
            return frames == null ? ErrorInvalidHandle : 0;
        }

        public static uint NmGetFrame(IntPtr captureFile, UInt32 frameNumber, out IntPtr rawFrame)
        {
            rawFrame = IntPtr.Zero;
            List<RawFrame> frames = Get<List<RawFrame>>(captureFile);
            if (frames == null || frameNumber >= frames.Count)
            {
                return frames == null ? ErrorInvalidHandle : ErrorNotFound;
            }
            rawFrame = Open(frames[(int)frameNumber]);
            return 0;
        }

        /// <summary>
        /// Dissects the frame with PacketDotNet and keeps the known fields and protocols that it holds.
        /// </summary>
        public static uint NmParseFrame(IntPtr frameParser, IntPtr rawFrame, UInt32 frameNumber, NmFrameParsingOption options, out IntPtr parsedFrame, out IntPtr insertedRawFrame)
        {
            // frameNumber and options are ignored, no display strings are built and
            // insertedRawFrame always stays zero. The real NmParseFrame can hand back an inserted
            // frame, such as reassembled data, in that out parameter.
            parsedFrame = IntPtr.Zero;
            insertedRawFrame = IntPtr.Zero;
            Configuration configuration = Get<Configuration>(frameParser);
            RawFrame raw = Get<RawFrame>(rawFrame);
            if (configuration == null || raw == null)
            {
                return ErrorInvalidHandle;
            }

            ParsedFrame frame = new ParsedFrame { Configuration = configuration, TimeStamp = raw.TimeStamp };
            Packet packet = Packet.ParsePacket(raw.LinkType, raw.Data);
            frame.Protocols.Add(raw.LinkType == LinkLayers.Ethernet ? "ethernet" : "wifi");

            EthernetPacket ethernet = packet as EthernetPacket;
            if (ethernet != null)
            {
                frame.Fields["ethernet.SourceAddress"] = ethernet.SourceHardwareAddress.GetAddressBytes();
                frame.Fields["ethernet.DestinationAddress"] = ethernet.DestinationHardwareAddress.GetAddressBytes();
            }

            // A data frame from the distribution system goes from the AP to a client, one to it the other way.
            DataFrame wifiData = packet as DataFrame;
            if (wifiData != null && wifiData.FrameControl.FromDS != wifiData.FrameControl.ToDS)
            {
                string direction = wifiData.FrameControl.FromDS ? "WiFi.Data.APToClient." : "WiFi.Data.ClientToAP.";
                frame.Fields[direction + "SA"] = wifiData.SourceAddress.GetAddressBytes();
                frame.Fields[direction + "DA"] = wifiData.DestinationAddress.GetAddressBytes();
            }

            // PacketDotNet leaves an 802.11 data frame's payload unparsed: read its LLC/SNAP header here.
            byte[] payload = wifiData == null ? null : wifiData.PayloadData;
            if (payload != null && payload.Length > 8 && payload[0] == 0xaa && payload[1] == 0xaa && payload[2] == 3)
            {
                EthernetType type = (EthernetType)(payload[6] << 8 | payload[7]);
                ByteArraySegment segment = new ByteArraySegment(payload, 8, payload.Length - 8);
                wifiData.PayloadPacket = type == EthernetType.IPv4 ? new IPv4Packet(segment)
                    : type == EthernetType.IPv6 ? new IPv6Packet(segment)
                    : type == EthernetType.Arp ? new ArpPacket(segment) : (Packet)null;
            }

            IPPacket ip = packet.Extract<IPPacket>();
            if (ip != null)
            {
                string version = ip is IPv4Packet ? "ipv4" : "ipv6";
                frame.Protocols.Add(version);
                frame.Fields[version + ".SourceAddress"] = ip.SourceAddress.GetAddressBytes();
                frame.Fields[version + ".DestinationAddress"] = ip.DestinationAddress.GetAddressBytes();
            }
            if (packet.Extract<ArpPacket>() != null)
            {
                frame.Protocols.Add("arp");
            }
            if (packet.Extract<TcpPacket>() != null)
            {
                frame.Protocols.Add("tcp");
            }
            if (packet.Extract<UdpPacket>() != null)
            {
                frame.Protocols.Add("udp");
            }

            parsedFrame = Open(frame);
            return 0;
        }

        public static uint NmEvaluateFilter(IntPtr parsedFrame, UInt32 filterId, out bool passed)
        {
            passed = false;
            ParsedFrame frame = Get<ParsedFrame>(parsedFrame);
            if (frame == null || filterId >= frame.Configuration.Filters.Count)
            {
                return frame == null ? ErrorInvalidHandle : ErrorNotFound;
            }

            passed = frame.Configuration.Filters[(int)filterId].Any(group => group.All(term =>
            {
                byte[] value;
                return term.Value == null ? frame.Protocols.Contains(term.Name)
                    : frame.Fields.TryGetValue(term.Name, out value) && value.SequenceEqual(term.Value);
            }));
            return 0;
        }

        /// <summary>
        /// Copies the value of a field that the frame holds; a field the frame lacks is not found.
        /// </summary>
        public static uint NmGetFieldInBuffer(IntPtr parsedFrame, UInt32 fieldId, UInt32 bufferSize, byte[] buffer, out UInt32 returnLength)
        {
            returnLength = 0;
            ParsedFrame frame = Get<ParsedFrame>(parsedFrame);
            byte[] value;
            if (frame == null || fieldId >= frame.Configuration.Fields.Count ||
                !frame.Fields.TryGetValue(frame.Configuration.Fields[(int)fieldId], out value))
            {
                return frame == null ? ErrorInvalidHandle : ErrorNotFound;
            }

            returnLength = (UInt32)value.Length;
            if (bufferSize < value.Length)
            {
                return ErrorInsufficientBuffer;
            }
            Array.Copy(value, buffer, value.Length);
            return 0;
        }

        public static uint NmGetRawFrameLength(IntPtr rawFrame, out UInt32 length)
        {
            RawFrame raw = Get<RawFrame>(rawFrame);
            length = raw == null ? 0 : (UInt32)raw.Data.Length;
            return raw == null ? ErrorInvalidHandle : 0;
        }

        /// <summary>
        /// The frame's time as FILETIME ticks: 100 ns since 1601, UTC.
        /// </summary>
        public static uint NmGetFrameTimeStamp(IntPtr parsedFrame, out UInt64 timeStamp)
        {
            ParsedFrame frame = Get<ParsedFrame>(parsedFrame);
            timeStamp = frame == null ? 0 : frame.TimeStamp;
            return frame == null ? ErrorInvalidHandle : 0;
        }

        public static uint NmCloseHandle(IntPtr objectHandle)
        {
            lock (handles)
            {
                handles.Remove(objectHandle);
            }
            return 0;
        }

        /// <summary>
        /// The stand-in keeps no engine-wide state beyond the handles, which their owners close one by one.
        /// </summary>
        public static uint NmApiClose()
        {
            return 0;
        }

        private static IntPtr Open(object item)
        {
            lock (handles)
            {
                IntPtr handle = new IntPtr(++lastHandle);
                handles[handle] = item;
                return handle;
            }
        }

        private static T Get<T>(IntPtr handle) where T : class
        {
            lock (handles)
            {
                object item;
                handles.TryGetValue(handle, out item);
                return item as T;
            }
        }

        private static Term ParseTerm(string text)
        {
            text = text.Trim();
            Match comparison = Regex.Match(text, @"^(\S+)\s*==\s*(\S+)$");
            if (!comparison.Success)
            {
                string protocol = knownProtocols.FirstOrDefault(p => String.Equals(p, text, StringComparison.OrdinalIgnoreCase));
                return protocol == null ? null : new Term { Name = protocol };
            }

            string field = knownFields.FirstOrDefault(f => String.Equals(f, comparison.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
            string value = comparison.Groups[2].Value;
            IPAddress address;
            if (field == null)
            {
                return null;
            }
            if (field.StartsWith("ip", StringComparison.Ordinal))
            {
                AddressFamily family = field.StartsWith("ipv4", StringComparison.Ordinal) ? AddressFamily.InterNetwork : AddressFamily.InterNetworkV6;
                bool valid = IPAddress.TryParse(value, out address) && address.AddressFamily == family;
                return valid ? new Term { Name = field, Value = address.GetAddressBytes() } : null;
            }

            // A hardware address: 00-11-22-33-44-55, 00:11:22:33:44:55 or 001122334455.
            string hex = value.Replace("-", "").Replace(":", "");
            if (!Regex.IsMatch(hex, "^[0-9A-Fa-f]{12}$"))
            {
                return null;
            }
            return new Term { Name = field, Value = Enumerable.Range(0, 6).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray() };
        }

        private static uint ReadUInt32(byte[] bytes, int offset, bool swapped)
        {
            uint value = BitConverter.ToUInt32(bytes, offset);
            return swapped ? Swap(value) : value;
        }

        private static uint Swap(uint value)
        {
            return (value >> 24) | ((value >> 8) & 0xff00) | ((value << 8) & 0xff0000) | (value << 24);
        }
    }
}

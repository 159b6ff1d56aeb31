using System;
using System.Net;

using Microsoft.NetworkMonitor;

namespace NetworkAddresses
{
    /// <summary>
    /// An address read from one field of a parsed frame. Two addresses of the same kind and value are equal.
    /// </summary>
    public abstract class Address
    {
        private readonly byte[] value;

        protected Address(IntPtr parsedFrame, UInt32 fieldId, UInt32 length)
        {
            byte[] buffer = new byte[length];
            UInt32 returnLength;
            if (NetmonAPI.NmGetFieldInBuffer(parsedFrame, fieldId, length, buffer, out returnLength) == 0 && returnLength == length)
            {
                value = buffer;
            }
        }

        /// <summary>
        /// The address as text, null when the frame lacks the field.
        /// </summary>
        public string Display
        {
            get { return value == null ? null : Format(value); }
        }

        public bool IsValid()
        {
            return value != null;
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType() && ((Address)obj).Display == Display;
        }

        public override int GetHashCode()
        {
            return Display == null ? 0 : Display.GetHashCode();
        }

        /// <summary>
        /// IP addresses read as 192.168.1.10 and 2001:db8::1.
        /// </summary>
        protected virtual string Format(byte[] address)
        {
            return new IPAddress(address).ToString();
        }
    }

    /// <summary>
    /// A hardware (Ethernet or Wi-Fi) address: 00-11-22-33-44-55.
    /// </summary>
    public class MachineAddress : Address
    {
        public MachineAddress(IntPtr parsedFrame, UInt32 fieldId)
            : base(parsedFrame, fieldId, 6)
        {
        }

        protected override string Format(byte[] address)
        {
            return BitConverter.ToString(address);
        }
    }

    public class IPv4Address : Address
    {
        public IPv4Address(IntPtr parsedFrame, UInt32 fieldId)
            : base(parsedFrame, fieldId, 4)
        {
        }
    }

    public class IPv6Address : Address
    {
        public IPv6Address(IntPtr parsedFrame, UInt32 fieldId)
            : base(parsedFrame, fieldId, 16)
        {
        }
    }
}

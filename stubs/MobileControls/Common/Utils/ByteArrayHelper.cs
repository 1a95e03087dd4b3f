// Stand-in for the maker's MobileControls library, written from TorreVia's calls: conversions
// between the heater's Bluetooth characteristic bytes and text, IP addresses and numbers.
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace MobileControls.Common.Utils
{
    public static class ByteArrayHelper
    {
        /// <summary>The bytes in little-endian order, whatever the host's order is.</summary>
        public static byte[] ToLittleEndian(byte[] data)
        {
            if (data == null) return new byte[0];
            var copy = (byte[])data.Clone();
            if (!BitConverter.IsLittleEndian) Array.Reverse(copy);
            return copy;
        }

        public static byte[] GetBytes(string text) => Encoding.UTF8.GetBytes(text ?? string.Empty);

        public static byte[] GetBytes(byte value) => new[] { value };

        /// <summary>UTF-8 text of the bytes, without the NUL padding at the end.</summary>
        public static string ReadString(byte[] data)
        {
            if (data == null) return string.Empty;
            return Encoding.UTF8.GetString(data).TrimEnd('\0');
        }

        /// <summary>Four bytes as "a.b.c.d" (empty when fewer than four).</summary>
        public static string ReadIp(byte[] data)
        {
            if (data == null || data.Length < 4) return string.Empty;
            return string.Join(".", data.Take(4).Select(b => b.ToString()));
        }

        /// <summary>Dotted text as four bytes (zeros when empty or not an IPv4 address).</summary>
        public static byte[] GetByteArrayForIPAddress(string ip)
        {
            if (!string.IsNullOrWhiteSpace(ip) && IPAddress.TryParse(ip.Trim(), out var address)
                && address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                return address.GetAddressBytes();
            }
            return new byte[4];
        }

        /// <summary>Two little-endian bytes as decimal text, e.g. "8080".</summary>
        public static string UInt16StringFromBytes(byte[] data)
        {
            if (data == null || data.Length < 2) return string.Empty;
            return BitConverter.ToUInt16(ToLittleEndian(data.Take(2).ToArray()), 0).ToString();
        }

        /// <summary>Decimal text as two little-endian bytes (zero when it is not a number).</summary>
        public static byte[] GetByteArrayForU16Int(string number)
        {
            ushort.TryParse(number?.Trim(), out ushort value);
            return ToLittleEndian(BitConverter.GetBytes(value));
        }

        public static bool AreArraysEqual(byte[] first, byte[] second)
        {
            if (first == null || second == null) return first == second;
            return first.SequenceEqual(second);
        }
    }
}

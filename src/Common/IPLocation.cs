/*
 * Finds the region for an IPv4 address in a binary data file. The whole file is read, its index is
 * binary-searched, and offsets are followed to two null-terminated GB2312 strings. The index runs
 * from the offset stored in bytes 0–3 to the offset stored in bytes 4–7. It uses 7-byte
 * little-endian entries: a start address followed by a 3-byte record offset.
 */
using System.IO;
using System.Net;
using System.Text;

namespace IPLocation
{
    /// <summary>
    /// 从 QQWry.dat 查询 IPv4 地址所在地区
    /// </summary>
    public class IPLocation
    {
        public static string IPLocate(string datFile, string ip)
        {
            byte[] data = File.ReadAllBytes(datFile);
            byte[] b = IPAddress.Parse(ip.Trim()).GetAddressBytes();
            uint value = ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
            uint first = U32(data, 0), last = U32(data, 4);
            long lo = 0, hi = (last - first) / 7;
            while (lo < hi)
            {
                // Rounding the midpoint up keeps the loop moving when lo and hi are adjacent. The
                // search stops on the last entry whose start is at or below the address.
                long mid = (lo + hi + 1) / 2;
                if (U32(data, first + mid * 7) <= value)
                    lo = mid;
                else
                    hi = mid - 1;
            }
            int record = U24(data, (int)(first + lo * 7 + 4));
            // A record begins with its range's end address; an address outside the chosen range
            // gives "".
            if (U32(data, first + lo * 7) > value || U32(data, record) < value)
                return "";
            int pos = record + 4;
            string country;
            int areaPos, end;
            // A mode byte of 1 moves the whole country-and-area pair to another offset. A byte of
            // 2 moves only the country string, and the area then starts four bytes after that
            // byte.
            if (data[pos] == 1)
            {
                pos = U24(data, pos + 1);
                if (data[pos] == 2)
                {
                    country = Str(data, U24(data, pos + 1), out end);
                    areaPos = pos + 4;
                }
                else
                {
                    country = Str(data, pos, out areaPos);
                }
            }
            else if (data[pos] == 2)
            {
                country = Str(data, U24(data, pos + 1), out end);
                areaPos = pos + 4;
            }
            else
            {
                country = Str(data, pos, out areaPos);
            }
            if (data[areaPos] == 1 || data[areaPos] == 2)
                areaPos = U24(data, areaPos + 1);
            // An area offset of 0 means there is no area.
            return (country + " " + (areaPos == 0 ? "" : Str(data, areaPos, out end))).Trim();
        }

        private static uint U32(byte[] d, long p)
        {
            return (uint)(d[p] | d[p + 1] << 8 | d[p + 2] << 16 | d[p + 3] << 24);
        }

        private static int U24(byte[] d, int p)
        {
            return d[p] | d[p + 1] << 8 | d[p + 2] << 16;
        }

        private static string Str(byte[] d, int p, out int next)
        {
            int end = p;
            while (d[end] != 0)
                end++;
            next = end + 1;
            return Encoding.GetEncoding("gb2312").GetString(d, p, end - p);
        }
    }
}

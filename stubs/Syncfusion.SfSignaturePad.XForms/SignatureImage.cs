// Part of the stand-in for Syncfusion.SfSignaturePad.XForms: writes the pad's pixels as a PNG file
// (8-bit RGB, one zlib stream, no filtering) without System.Drawing.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Syncfusion.XForms.SignaturePad
{
    static class SignatureImage
    {
        static readonly uint[] CrcTable = MakeCrcTable();

        public static byte[] EncodePng(byte[] rgb, int width, int height)
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);

            var header = new MemoryStream();
            WriteUInt32(header, (uint)width);
            WriteUInt32(header, (uint)height);
            header.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);
            WriteChunk(png, "IHDR", header.ToArray());

            // Each row starts with filter type 0 (none).
            var rowLength = width * 3;
            var raw = new byte[height * (rowLength + 1)];
            for (var y = 0; y < height; y++)
            {
                Buffer.BlockCopy(rgb, y * rowLength, raw, y * (rowLength + 1) + 1, rowLength);
            }

            WriteChunk(png, "IDAT", Zlib(raw));
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] Zlib(byte[] data)
        {
            var output = new MemoryStream();
            output.WriteByte(0x78);
            output.WriteByte(0x9C);
            using (var deflate = new DeflateStream(output, CompressionLevel.Optimal, true))
            {
                deflate.Write(data, 0, data.Length);
            }

            uint a = 1, b = 0;
            foreach (var value in data)
            {
                a = (a + value) % 65521;
                b = (b + a) % 65521;
            }

            WriteUInt32(output, (b << 16) | a);
            return output.ToArray();
        }

        static void WriteChunk(Stream png, string type, byte[] data)
        {
            var typeBytes = Encoding.ASCII.GetBytes(type);
            WriteUInt32(png, (uint)data.Length);
            png.Write(typeBytes, 0, 4);
            png.Write(data, 0, data.Length);

            var crc = 0xFFFFFFFFu;
            crc = UpdateCrc(crc, typeBytes);
            crc = UpdateCrc(crc, data);
            WriteUInt32(png, crc ^ 0xFFFFFFFFu);
        }

        static uint UpdateCrc(uint crc, byte[] data)
        {
            foreach (var value in data)
            {
                crc = CrcTable[(crc ^ value) & 0xFF] ^ (crc >> 8);
            }

            return crc;
        }

        static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }

                table[n] = c;
            }

            return table;
        }

        static void WriteUInt32(Stream stream, uint value)
        {
            stream.WriteByte((byte)(value >> 24));
            stream.WriteByte((byte)(value >> 16));
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }
    }
}

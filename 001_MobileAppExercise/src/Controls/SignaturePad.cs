/*
 * Keeps drawn strokes as point arrays and renders them on request into an 8-bit greyscale PNG in
 * memory. GetImageStream scales the strokes to the requested width and paints each pair of
 * consecutive points into a white byte-per-pixel buffer with DrawSegment. EncodePng then wraps
 * that buffer in header, compressed-data and end chunks through WriteChunk and WriteUInt32, with
 * no imaging library.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace MobileAppExercise
{
    /// <summary>
    /// A pad that keeps the strokes drawn on it and gives them back as a black-on-white PNG image.
    /// </summary>
    public class SignaturePad : ContentView
    {
        const double StrokeWidth = 3;

        readonly List<Point[]> strokes = new List<Point[]>();

        public SignaturePad()
        {
            BackgroundColor = Color.White;
        }

        /// <summary>
        /// What a finger drawing on the pad does: one stroke through the points, in pad
        /// coordinates. A disabled pad takes no strokes.
        /// </summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            // The sequence is materialised once; empty strokes are dropped, and strokes arriving
            // while IsEnabled is false are discarded rather than queued.
            var stroke = points.ToArray();
            if (IsEnabled && stroke.Length > 0)
            {
                strokes.Add(stroke);
            }
        }

        /// <summary>
        /// The signature as a PNG image (8-bit grey) width pixels wide, the pad scaled to it.
        /// </summary>
        public Stream GetImageStream(int width)
        {
            // Falls back from the laid-out size to the requested size to the output width. For
            // example, a 300x150 pad rendered at width 600 gives scale 2, height 300 and a stroke
            // radius of 3 pixels.
            double padWidth = Width > 0 ? Width : WidthRequest > 0 ? WidthRequest : width;
            double padHeight = Height > 0 ? Height : HeightRequest > 0 ? HeightRequest : padWidth;
            double scale = width / padWidth;
            int height = Math.Max(1, (int)Math.Round(padHeight * scale));
            // Clamped so that small scales still draw a visible line: a 600-wide pad rendered at
            // width 100 gives 0.25, which is raised to 0.5.
            double radius = Math.Max(0.5, StrokeWidth * scale / 2);

            var grey = new byte[width * height];
            // Needed because a new byte array is all zero, which would be black.
            for (int i = 0; i < grey.Length; i++)
            {
                grey[i] = 255;
            }

            foreach (var stroke in strokes)
            {
                for (int i = 0; i < stroke.Length; i++)
                {
                    // For i = 0 the segment runs from the first point to itself, so a one-point
                    // stroke still leaves a dot and every stroke starts with a round cap.
                    var from = stroke[Math.Max(0, i - 1)];
                    DrawSegment(grey, width, height, new Point(from.X * scale, from.Y * scale), new Point(stroke[i].X * scale, stroke[i].Y * scale), radius);
                }
            }

            return new MemoryStream(EncodePng(grey, width, height));
        }

        static void DrawSegment(byte[] grey, int width, int height, Point a, Point b, double radius)
        {
            int left = Math.Max(0, (int)Math.Floor(Math.Min(a.X, b.X) - radius));
            int right = Math.Min(width - 1, (int)Math.Ceiling(Math.Max(a.X, b.X) + radius));
            int top = Math.Max(0, (int)Math.Floor(Math.Min(a.Y, b.Y) - radius));
            int bottom = Math.Min(height - 1, (int)Math.Ceiling(Math.Max(a.Y, b.Y) + radius));
            double dx = b.X - a.X;
            double dy = b.Y - a.Y;
            double lengthSquared = dx * dx + dy * dy;

            for (int y = top; y <= bottom; y++)
            {
                for (int x = left; x <= right; x++)
                {
                    var p = new Point(x + 0.5, y + 0.5);
                    // Projects the pixel centre onto the segment. Clamping t to 0..1 makes pixels
                    // past an end measure to that endpoint, giving round caps, and a zero-length
                    // segment measures to point a.
                    double t = lengthSquared == 0 ? 0 : ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSquared;
                    t = Math.Max(0, Math.Min(1, t));
                    if (p.Distance(new Point(a.X + t * dx, a.Y + t * dy)) <= radius)
                    {
                        grey[y * width + x] = 0;
                    }
                }
            }
        }

        static byte[] EncodePng(byte[] grey, int width, int height)
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);

            var header = new MemoryStream();
            WriteUInt32(header, (uint)width);
            WriteUInt32(header, (uint)height);
            header.Write(new byte[] { 8, 0, 0, 0, 0 }, 0, 5);
            WriteChunk(png, "IHDR", header.ToArray());

            // Each row starts with filter type 0 (none).
            var raw = new byte[height * (width + 1)];
            for (int y = 0; y < height; y++)
            {
                Buffer.BlockCopy(grey, y * width, raw, y * (width + 1) + 1, width);
            }

            var zlib = new MemoryStream();
            // zlib framing: two header bytes, then the raw deflate data, then an Adler-32 checksum
            // of the uncompressed bytes, which DeflateStream alone does not write.
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x9C);
            // leaveOpen keeps zlib writable, and the deflate stream must be disposed first so all
            // compressed data is flushed before the checksum is appended.
            using (var deflate = new DeflateStream(zlib, CompressionLevel.Optimal, true))
            {
                deflate.Write(raw, 0, raw.Length);
            }
            uint a = 1, b = 0;
            foreach (var value in raw)
            {
                a = (a + value) % 65521;
                b = (b + a) % 65521;
            }
            WriteUInt32(zlib, (b << 16) | a);

            WriteChunk(png, "IDAT", zlib.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteChunk(Stream png, string type, byte[] data)
        {
            var typeBytes = Encoding.ASCII.GetBytes(type);
            WriteUInt32(png, (uint)data.Length);
            png.Write(typeBytes, 0, 4);
            png.Write(data, 0, data.Length);

            // CRC-32 over the chunk type and data but not the length, which PNG requires at the
            // end of every chunk.
            uint crc = 0xFFFFFFFF;
            foreach (var value in typeBytes.Concat(data))
            {
                crc ^= value;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            WriteUInt32(png, crc ^ 0xFFFFFFFF);
        }

        static void WriteUInt32(Stream stream, uint value)
        {
            // Big-endian, the byte order used by both PNG and zlib.
            stream.WriteByte((byte)(value >> 24));
            stream.WriteByte((byte)(value >> 16));
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }
    }
}

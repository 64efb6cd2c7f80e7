// Stand-in for Zebra.Sdk.Printer (Zebra Link-OS SDK): prints an image as a ZPL graphic field.
using System.Text;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Graphics;

namespace Zebra.Sdk.Printer
{
    public static class ZebraPrinterFactory
    {
        public static ZebraPrinter GetInstance(Connection connection)
        {
            return new ZebraPrinter(connection);
        }
    }

    public class ZebraPrinter
    {
        readonly Connection connection;

        internal ZebraPrinter(Connection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Scales the image to width x height (0 keeps the image's own size), turns each pixel darker
        /// than mid-grey black, and sends it at x,y as ^GFA hex; insideFormat false wraps it in ^XA..^XZ.
        /// </summary>
        public void PrintImage(ZebraImageI image, int x, int y, int width, int height, bool insideFormat)
        {
            var source = (ZebraImage)image;
            int w = width > 0 ? width : source.Width;
            int h = height > 0 ? height : source.Height;
            int bytesPerRow = (w + 7) / 8;
            var hex = new StringBuilder();
            for (int row = 0; row < h; row++)
            {
                int sy = row * source.Height / h;
                for (int b = 0; b < bytesPerRow; b++)
                {
                    int bits = 0;
                    for (int bit = 0; bit < 8; bit++)
                    {
                        int col = b * 8 + bit;
                        if (col < w && source.Grey[sy * source.Width + col * source.Width / w] < 128)
                        {
                            bits |= 0x80 >> bit;
                        }
                    }
                    hex.Append(bits.ToString("X2"));
                }
            }
            int total = bytesPerRow * h;
            string field = $"^FO{x},{y}^GFA,{total},{total},{bytesPerRow},{hex}^FS";
            string zpl = insideFormat ? field : "^XA" + field + "^XZ";
            connection.Write(Encoding.UTF8.GetBytes(zpl));
        }
    }
}

namespace Zebra.Sdk.Settings
{
    /// <summary>Namespace placeholder: the app imports it and uses nothing from it.</summary>
    internal static class Placeholder { }
}

namespace Zebra.Sdk.Card.Containers
{
    /// <summary>Namespace placeholder: the app imports it and uses nothing from it.</summary>
    internal static class Placeholder { }
}

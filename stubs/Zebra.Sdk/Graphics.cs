// Stand-in for Zebra.Sdk.Graphics (Zebra Link-OS SDK): an image loaded from a file for the printer.
using System.IO;
using StbImageSharp;

namespace Zebra.Sdk.Graphics
{
    public interface ZebraImageI
    {
    }

    /// <summary>Pixels as 8-bit grey, row by row.</summary>
    internal class ZebraImage : ZebraImageI
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public byte[] Grey { get; set; }
    }
}

namespace Zebra.Sdk.Graphics.Shared
{
    public class ZebraImageFactory
    {
        public static ZebraImageFactory Current { get; } = new ZebraImageFactory();

        /// <summary>Decodes a JPEG, PNG or BMP file.</summary>
        public ZebraImageI GetImage(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var image = ImageResult.FromStream(stream, ColorComponents.Grey);
                return new ZebraImage { Width = image.Width, Height = image.Height, Grey = image.Data };
            }
        }
    }
}

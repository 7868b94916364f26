// Plain stand-ins of the BMP reader (B83.Image.BMP) and the GIF decoder (Gif.Components) that
// IntractionManager calls, with only the members it calls; both decode through System.Drawing.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using UnityEngine;

namespace B83.Image.BMP
{
    public class BMPLoader
    {
        public BMPImage LoadBMP(byte[] bytes) => new BMPImage(new Bitmap(new MemoryStream(bytes)));
    }

    public class BMPImage
    {
        readonly Bitmap bitmap;
        internal BMPImage(Bitmap bitmap) { this.bitmap = bitmap; }

        public Texture2D ToTexture2D()
        {
            var tex = new Texture2D(1, 1);
            tex.SetBitmap(bitmap);
            return tex;
        }
    }
}

namespace Gif.Components
{
    public class GifDecoder
    {
        System.Drawing.Image image;

        /// <summary>Reads the whole file; 0 when it is read, 2 when it cannot be opened.</summary>
        public int Read(string name)
        {
            if (!File.Exists(name)) return 2;
            image = new Bitmap(new MemoryStream(File.ReadAllBytes(name)));
            return 0;
        }

        /// <summary>A copy of frame n; frame 0 is the one shown already (and a still GIF has no other).</summary>
        public System.Drawing.Image GetFrame(int n)
        {
            if (n != 0) image.SelectActiveFrame(FrameDimension.Time, n);
            return new Bitmap(image);
        }

        public System.Drawing.Image GetImage() => image;
    }
}

// Stand-in for SignaturePad.Forms: a Forms view that keeps the strokes added to it and draws them into a PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    /// <summary>
    /// Xamarin SignaturePad's SignatureImageFormat also offers Jpeg; this stub has only Png.
    /// </summary>
    public enum SignatureImageFormat { Png }

    public class SignaturePadView : View
    {
        public static readonly BindableProperty StrokeCompletedCommandProperty =
            BindableProperty.Create(nameof(StrokeCompletedCommand), typeof(ICommand), typeof(SignaturePadView));

        readonly List<Point[]> strokes = new List<Point[]>();

        public ICommand StrokeCompletedCommand
        {
            get => (ICommand)GetValue(StrokeCompletedCommandProperty);
            set => SetValue(StrokeCompletedCommandProperty, value);
        }

        /// <summary>Draws one stroke through the given points (view coordinates), as a finger would.</summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            var stroke = points.ToArray();
            if (stroke.Length == 0)
                return;
            strokes.Add(stroke);
            if (StrokeCompletedCommand?.CanExecute(null) == true)
                StrokeCompletedCommand.Execute(null);
        }

        public void Clear() => strokes.Clear();

        /// <summary>Black strokes on white; null when nothing was drawn.</summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            // The format and keepAspectRatio arguments are ignored here: the result is always a
            // PNG, cropped or not by shouldCrop alone.
            if (strokes.Count == 0)
                return Task.FromResult<Stream>(null);
            const int pad = 4;
            var all = strokes.SelectMany(s => s).ToArray();
            int left = shouldCrop ? (int)all.Min(p => p.X) - pad : 0, top = shouldCrop ? (int)all.Min(p => p.Y) - pad : 0;
            int width = (int)all.Max(p => p.X) - left + pad + 1, height = (int)all.Max(p => p.Y) - top + pad + 1;
            int row = width + 1;
            var raw = Enumerable.Range(0, height * row).Select(i => (byte)(i % row == 0 ? 0 : 255)).ToArray();
            foreach (var s in strokes)
                for (int i = 0; i < s.Length; i++)
                {
                    Point a = s[Math.Max(i - 1, 0)], b = s[i];
                    int steps = (int)Math.Max(Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y)) + 1;
                    for (int k = 0; k <= steps; k++)
                    {
                        int cx = (int)(a.X + (b.X - a.X) * k / steps) - left, cy = (int)(a.Y + (b.Y - a.Y) * k / steps) - top;
                        // Every stroke is a fixed black line three pixels wide on white, where the
                        // real view draws with its StrokeColor, StrokeWidth and BackgroundColor.
                        for (int dy = -1; dy <= 1; dy++)
                            for (int dx = -1; dx <= 1; dx++)
                                if (cx + dx >= 0 && cy + dy >= 0 && cx + dx < width && cy + dy < height)
                                    raw[(cy + dy) * row + 1 + cx + dx] = 0;
                    }
                }
            return Task.FromResult<Stream>(new MemoryStream(Png(raw, width, height)));
        }

        // 8-bit greyscale PNG: one IHDR, one zlib-wrapped IDAT, IEND.
        // raw: rows of (filter byte 0, pixels).
        static byte[] Png(byte[] raw, int width, int height)
        {
            var zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x9C);
            using (var deflate = new DeflateStream(zlib, CompressionLevel.Optimal, true))
                deflate.Write(raw, 0, raw.Length);
            uint s1 = 1, s2 = 0;
            foreach (var b in raw)
            {
                s1 = (s1 + b) % 65521;
                s2 = (s2 + s1) % 65521;
            }
            Write32(zlib, (s2 << 16) | s1);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            Write32(header, (uint)width);
            Write32(header, (uint)height);
            header.Write(new byte[] { 8, 0, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", zlib.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            var body = type.Select(c => (byte)c).Concat(data).ToArray();
            Write32(png, (uint)data.Length);
            png.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            Write32(png, ~crc);
        }

        static void Write32(Stream s, uint v)
        {
            for (int shift = 24; shift >= 0; shift -= 8)
                s.WriteByte((byte)(v >> shift));
        }
    }
}

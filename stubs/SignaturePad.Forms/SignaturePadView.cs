// Stand-in for SignaturePad.Forms, which no package registry serves. There is no touch screen:
// the host hands the pad each finger stroke, and the strokes are drawn into a real PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    /// <summary>
    /// Only Png exists in this stub; the library's enum also has Jpeg.
    /// </summary>
    public enum SignatureImageFormat
    {
        Png
    }

    public class SignaturePadView : View
    {
        readonly List<Point[]> strokes = new List<Point[]>();

        public float StrokeWidth { get; set; } = 2;
        public Color StrokeColor { get; set; } = Color.Black;
        public string CaptionText { get; set; }
        public bool IsBlank => strokes.Count == 0;
        public int StrokeCount => strokes.Count;

        /// <summary>
        /// One finger stroke across the pad.
        /// </summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            strokes.Add(points.ToArray());
        }

        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop, bool keepAspectRatio)
        {
            var all = strokes.SelectMany(s => s).ToList();
            float margin = StrokeWidth;
            float left = 0, top = 0, width = (float)Math.Max(WidthRequest, 1), height = (float)Math.Max(HeightRequest, 1);
            if (shouldCrop && all.Count > 0)
            {
                left = (float)all.Min(p => p.X) - margin;
                top = (float)all.Min(p => p.Y) - margin;
                width = (float)all.Max(p => p.X) + margin - left;
                height = (float)all.Max(p => p.Y) + margin - top;
            }
            using (var surface = SKSurface.Create(new SKImageInfo((int)Math.Ceiling(width), (int)Math.Ceiling(height))))
            using (var paint = new SKPaint { Color = ToSKColor(StrokeColor), StrokeWidth = StrokeWidth, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, IsAntialias = true })
            {
                surface.Canvas.Clear(BackgroundColor.IsDefault ? SKColors.Transparent : ToSKColor(BackgroundColor));
                surface.Canvas.Translate(-left, -top);
                foreach (var stroke in strokes)
                {
                    using (var path = new SKPath())
                    {
                        path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                        foreach (var point in stroke.Skip(1))
                        {
                            path.LineTo((float)point.X, (float)point.Y);
                        }
                        surface.Canvas.DrawPath(path, paint);
                    }
                }
                using (var image = surface.Snapshot())
                {
                    return Task.FromResult<Stream>(new MemoryStream(image.Encode(SKEncodedImageFormat.Png, 100).ToArray()));
                }
            }
        }

        static SKColor ToSKColor(Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}

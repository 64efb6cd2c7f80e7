// Stand-in for Syncfusion.SfSignaturePad.XForms (SfSignaturePad): a pad that keeps the strokes
// drawn on it and, on Save, sets ImageSource to a PNG image of those strokes in StrokeColor over
// the pad's BackgroundColor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.SignaturePad
{
    public class SfSignaturePad : ContentView
    {
        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SfSignaturePad), Color.Black);

        public static readonly BindableProperty MinimumStrokeWidthProperty =
            BindableProperty.Create(nameof(MinimumStrokeWidth), typeof(double), typeof(SfSignaturePad), 1d);

        public static readonly BindableProperty MaximumStrokeWidthProperty =
            BindableProperty.Create(nameof(MaximumStrokeWidth), typeof(double), typeof(SfSignaturePad), 3d);

        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(SfSignaturePad), null);

        readonly List<Point[]> strokes = new List<Point[]>();

        public Color StrokeColor
        {
            get { return (Color)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); }
        }

        public double MinimumStrokeWidth
        {
            get { return (double)GetValue(MinimumStrokeWidthProperty); }
            set { SetValue(MinimumStrokeWidthProperty, value); }
        }

        public double MaximumStrokeWidth
        {
            get { return (double)GetValue(MaximumStrokeWidthProperty); }
            set { SetValue(MaximumStrokeWidthProperty, value); }
        }

        /// <summary>
        /// The signature image (PNG) made by the last Save, or null.
        /// </summary>
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// What a finger drawing on the pad does: one stroke through the points, in pad
        /// coordinates. A disabled pad takes no strokes.
        /// </summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            var stroke = points.ToArray();
            if (IsEnabled && stroke.Length > 0)
            {
                strokes.Add(stroke);
            }
        }

        /// <summary>
        /// Sets ImageSource to a PNG of the strokes drawn so far (null when nothing is drawn).
        /// </summary>
        public void Save()
        {
            if (strokes.Count == 0)
            {
                ImageSource = null;
                return;
            }

            var png = SignatureImage.EncodePng(Render(out var width, out var height), width, height);
            ImageSource = ImageSource.FromStream(() => new MemoryStream(png));
        }

        public void Clear()
        {
            strokes.Clear();
            ImageSource = null;
        }

        byte[] Render(out int width, out int height)
        {
            // Strokes have no speed here, so every stroke gets the middle of the width range.
            var radius = Math.Max(1, (MinimumStrokeWidth + MaximumStrokeWidth) / 2) / 2;
            var points = strokes.SelectMany(s => s).ToList();
            width = ImageSide(Width, WidthRequest, points.Max(p => p.X) + radius);
            height = ImageSide(Height, HeightRequest, points.Max(p => p.Y) + radius);

            var background = BackgroundColor == Color.Default ? Color.White : BackgroundColor;
            var ink = StrokeColor == Color.Default ? Color.Black : StrokeColor;
            var ink8 = new[]
            {
                Blend(ink.R, background.R, ink.A),
                Blend(ink.G, background.G, ink.A),
                Blend(ink.B, background.B, ink.A)
            };

            var rgb = new byte[width * height * 3];
            for (var i = 0; i < width * height; i++)
            {
                rgb[i * 3] = Channel(background.R);
                rgb[i * 3 + 1] = Channel(background.G);
                rgb[i * 3 + 2] = Channel(background.B);
            }

            foreach (var stroke in strokes)
            {
                for (var i = 0; i < stroke.Length; i++)
                {
                    var from = stroke[Math.Max(0, i - 1)];
                    DrawSegment(rgb, width, height, from, stroke[i], radius, ink8);
                }
            }

            return rgb;
        }

        static int ImageSide(double laidOut, double requested, double extent)
        {
            var side = laidOut > 0 ? laidOut : requested > 0 ? requested : extent;
            return Math.Max(1, (int)Math.Ceiling(side));
        }

        static void DrawSegment(byte[] rgb, int width, int height, Point a, Point b, double radius, byte[] ink)
        {
            var left = Math.Max(0, (int)Math.Floor(Math.Min(a.X, b.X) - radius));
            var right = Math.Min(width - 1, (int)Math.Ceiling(Math.Max(a.X, b.X) + radius));
            var top = Math.Max(0, (int)Math.Floor(Math.Min(a.Y, b.Y) - radius));
            var bottom = Math.Min(height - 1, (int)Math.Ceiling(Math.Max(a.Y, b.Y) + radius));

            for (var y = top; y <= bottom; y++)
            {
                for (var x = left; x <= right; x++)
                {
                    if (DistanceToSegment(new Point(x + 0.5, y + 0.5), a, b) <= radius)
                    {
                        var i = (y * width + x) * 3;
                        rgb[i] = ink[0];
                        rgb[i + 1] = ink[1];
                        rgb[i + 2] = ink[2];
                    }
                }
            }
        }

        static double DistanceToSegment(Point p, Point a, Point b)
        {
            var dx = b.X - a.X;
            var dy = b.Y - a.Y;
            var lengthSquared = dx * dx + dy * dy;
            var t = lengthSquared == 0 ? 0 : ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSquared;
            t = Math.Max(0, Math.Min(1, t));
            return p.Distance(new Point(a.X + t * dx, a.Y + t * dy));
        }

        static byte Channel(double value)
        {
            return (byte)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
        }

        static byte Blend(double ink, double background, double alpha)
        {
            return Channel(ink * alpha + background * (1 - alpha));
        }
    }
}

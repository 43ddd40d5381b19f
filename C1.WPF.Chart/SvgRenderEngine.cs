/*
 * Adapts the shared SVG render engine to WPF: it turns WPF brushes and XamlFont settings into the
 * base class's integer colors and font fields, measures text with one reusable TextBlock, and
 * encodes bitmap images as PNG bytes. Color output splits an ARGB value into an RGB hex string and
 * a separate opacity, with 0 meaning no paint. SetFont should come before measuring, because each
 * MeasureString call copies the current font onto the TextBlock.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace C1.WPF.Chart
{
    internal class SvgRenderEngine : C1.Chart.SvgRenderEngineBase
    {
        public SvgRenderEngine(double w, double h)
          : base(w, h)
        {
        }

        private XamlFont _font;
        private TextBlock _tb = new TextBlock();

        /// <summary>
        /// A null or non-XamlFont argument clears _font, so later measuring uses TextBlock
        /// defaults, while the inherited family and size fields keep their previous values.
        /// </summary>
        public override void SetFont(object font)
        {
            _font = font as XamlFont;

            if (_font != null)
            {
                // A missing family falls back to Segoe UI and a zero size falls back to 12; these
                // are the values written into the SVG.
                _fontFamily = _font.FontFamily != null
                    ? _font.FontFamily.Source
                    : "Segoe UI";

                _fontSize = _font.FontSize == 0
                    ? 12
                    : _font.FontSize;
            }
        }

        /// <summary>
        /// An integer is taken as an ARGB value and a solid brush is converted to one; null becomes
        /// 0, which is written as none. Any other brush type leaves the fill unchanged.
        /// </summary>
        public override void SetFill(object brush)
        {
            if (brush is int)
            {
                SetFill((int)brush);
            }
            else if (brush is SolidColorBrush)
            {
                SetFill(((SolidColorBrush)brush).Color.ToArgb());
            }
            else if (brush == null)
            {
                SetFill(0);
            }
        }

        /// <summary>
        /// Uses the same mapping as SetFill, applied to the stroke color.
        /// </summary>
        public override void SetStroke(object brush)
        {
            if (brush is int)
            {
                SetStroke((int)brush);
            }
            else if (brush is SolidColorBrush)
            {
                SetStroke(((SolidColorBrush)brush).Color.ToArgb());
            }
            else if (brush == null)
            {
                SetStroke(0);
            }
        }

        public override C1.Chart._Size MeasureString(string s)
        {
            UpdateFont(_tb);
            _tb.Text = s;

            // Infinite space gives the text's natural size on one line.
            _tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var w = _tb.DesiredSize.Width;
            var h = _tb.DesiredSize.Height;

            return new C1.Chart._Size(w, h);
        }

        public override C1.Chart._Size MeasureString(string s, C1.Chart._Size layoutSize)
        {
            UpdateFont(_tb);
            // Wrapping against the layout width lets long text break into lines, so the returned
            // height grows with the line count while the width stays within the layout width.
            _tb.TextWrapping = TextWrapping.Wrap;
            _tb.Text = s;

            _tb.Measure(new Size(layoutSize.Width, layoutSize.Height));
            var w = _tb.DesiredSize.Width;
            var h = _tb.DesiredSize.Height;

            return new C1.Chart._Size(w, h);
        }

        /// <summary>
        /// Returns PNG-encoded bytes for a BitmapSource and null for anything else.
        /// </summary>
        protected override byte[] GetPixels(object source)
        {
            byte[] data = null;

            var img = source as BitmapSource;

            if (img != null)
            {
                using (var memory = new MemoryStream())
                {
                    var pngEncoder = new PngBitmapEncoder();
                    pngEncoder.Frames.Add(BitmapFrame.Create(img));
                    pngEncoder.Save(memory);

                    // Rewinds after saving, because the encoder leaves the stream position at the
                    // end.
                    memory.Seek(0, SeekOrigin.Begin);
                    data = new byte[memory.Length];
                    memory.Read(data, 0, data.Length);
                }
            }

            return data;
        }

        protected override string ArgbToHex(int argb)
        {
            if (argb != 0)
            {
                var c = argb.FromArgb();
                // Alpha is dropped here and reported by GetOpacity instead: 0x80FF0000 gives
                // #FF0000 with opacity 128/255, about 0.5.
                return string.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);
            }
            else
            {
                // Zero, the value that null brushes map to, means no paint in SVG.
                return "none";
            }
        }

        protected override double GetOpacity(int argb)
        {
            if (argb != 0)
            {
                return argb.FromArgb().A / 255.0;
            }
            else
            {
                // Zero yields full opacity, since none already hides the paint.
                return 1;
            }
        }

        #region Helper Method

        /// <summary>
        /// Properties the font leaves unset are cleared, so values from an earlier measure do not
        /// carry over; family and size follow the same null and zero rules as SetFont.
        /// </summary>
        private void UpdateFont(TextBlock tb)
        {
            if (_font != null)
            {
                if (_font.FontFamily != null)
                    tb.FontFamily = _font.FontFamily;
                else
                    tb.ClearValue(TextBlock.FontFamilyProperty);

                if (_font.FontSize != 0)
                    tb.FontSize = _font.FontSize;
                else
                    tb.ClearValue(TextBlock.FontSizeProperty);

                tb.FontStyle = _font.FontStyle;
                tb.FontWeight = _font.FontWeight;
                tb.FontStretch = _font.FontStretch;
            }
            else
            {
                tb.ClearValue(TextBlock.FontFamilyProperty);
                tb.ClearValue(TextBlock.FontSizeProperty);
                tb.ClearValue(TextBlock.FontStyleProperty);
                tb.ClearValue(TextBlock.FontWeightProperty);
                tb.ClearValue(TextBlock.FontStretchProperty);
            }
        }
        #endregion Helper Method
    }
}

/*
 * Renders a profile name and its slot number into monochrome BMP byte arrays, and checks whether a
 * name fits the name area. Callers on any thread go through RenderName or DoesFit, which re-run
 * themselves on the window's dispatcher thread. Rendering sets the labels and alignment, pumps
 * messages, then captures the root element (name plus number) and the name border alone. The
 * typeface and fit limits are read once in the constructor.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
namespace CBProFirmwareUtils {
    public partial class ProfileNameRenderer : Window, IProfileNameRenderer {
        /// <summary>
        /// Any Arabic or Hebrew character marks the name as right-to-left, which switches it to
        /// right alignment.
        /// </summary>
        private Regex _RightToLeftRegex = new Regex("\\p{IsArabic}|\\p{IsHebrew}");
        private Typeface _typeface;
        /// <summary>
        /// DoesFit's limits: the root element's MaxWidth and Height, and the label font's line
        /// spacing times its size.
        /// </summary>
        private double _fitWidth;
        private double _fitHeight;
        private double _fitLineHeight;
        /// <summary>
        /// When set, each element is flipped with the YInversionTransform resource before capture.
        /// </summary>
        private bool _invertYAxis;
        public ProfileNameRenderer() {
            InitializeComponent();
            _typeface = new Typeface(_nameLabel.FontFamily, _nameLabel.FontStyle, _nameLabel.FontWeight, _nameLabel.FontStretch);
            _fitWidth = _rootElement.MaxWidth;
            _fitHeight = _rootElement.Height;
            _fitLineHeight = _nameLabel.FontFamily.LineSpacing * _nameLabel.FontSize;
        }
        public bool InvertYAxis {
            get {
                return _invertYAxis;
            }
            set {
                _invertYAxis = value;
            }
        }
        public void RenderName(string name, int slotNumber, out byte[] numberedBitmap, out byte[] unnumberedBitmap) {
            Tuple<byte[], byte[]> result = _RenderName(name, slotNumber);
            numberedBitmap = result.Item1;
            unnumberedBitmap = result.Item2;
        }
        private Tuple<byte[], byte[]> _RenderName(string name, int slotNumber) {
            if (!Dispatcher.CheckAccess()) {
                return (Tuple<byte[], byte[]>)Dispatcher.Invoke(new Func<string, int, Tuple<byte[], byte[]>>(_RenderName), new object[] {
                                                                            name,
                                                                            slotNumber
                                                                        });
            } else {
                _nameLabel.Text = name;
                // Right-to-left names get the full MaxWidth so right alignment can push them to
                // the right edge; otherwise NaN restores automatic width sized to the content.
                if (_RightToLeftRegex.IsMatch(name)) {
                    _nameAlignmentBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    _rootElement.Width = _rootElement.MaxWidth;
                } else {
                    _nameAlignmentBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    _rootElement.Width = double.NaN;
                }
                _slotLabel.Text = EVTARA.FIT.DotNetCommons.MiscUtils.ToInvariantString(slotNumber);
                // Pumps pending messages so the new text, alignment and width can take effect
                // before ActualWidth and ActualHeight are read.
                System.Windows.Forms.Application.DoEvents();
                byte[] nameBitmapNumbered = RenderElement(_rootElement);
                byte[] nameBitmap = RenderElement(_nameBorder);
                return new Tuple<byte[], byte[]>(nameBitmapNumbered, nameBitmap);
            }
        }
        private byte[] RenderElement(FrameworkElement element) {
            if (_invertYAxis) {
                element.RenderTransform = (Transform)Resources["YInversionTransform"];
                System.Windows.Forms.Application.DoEvents();
            }
            BmpBitmapEncoder encoder = new BmpBitmapEncoder();
            int width = (int)element.ActualWidth;
            // Odd widths are rounded up, so 137 pixels becomes 138 and the bitmap width is even;
            // the height is only truncated.
            if (width % 2 == 1) {
                width++;
            }
            RenderTargetBitmap source = new RenderTargetBitmap(width, (int)element.ActualHeight, 96, 96,
                    PixelFormats.Pbgra32);
            source.Render(element);
            // Reduces the 32-bit render to one bit per pixel before BMP encoding.
            BitmapSource bmp = new FormatConvertedBitmap(source, PixelFormats.BlackWhite, source.Palette, 0);
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            MemoryStream output = new MemoryStream();
            encoder.Save(output);
            encoder.Frames.Clear();
            // Clears the inversion transform so later layout and renders start untransformed.
            element.RenderTransform = null;
            return output.ToArray();
        }
        public bool DoesFit(string name) {
            if (!Dispatcher.CheckAccess()) {
                return (bool)Dispatcher.Invoke(new Func<string, bool>(DoesFit), new object[] {
                                                                            name,
                                                                        });
            } else {
                // Wraps the name at _fitWidth with a fixed line height and no trimming; it fits
                // only if the drawn geometry's height is strictly below _fitHeight, so a name
                // wrapping onto too many lines fails.
                return new FormattedText(name, Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight,
                    _typeface, _nameLabel.FontSize, Brushes.Black) {
                        MaxTextWidth = _fitWidth,
                        LineHeight = _fitLineHeight,
                        Trimming = TextTrimming.None,
                }
                    .BuildGeometry(new Point(0, 0)).Bounds.Height < _fitHeight;
            }
        }
    }
}

// Stand-in for QRCoder.Xaml (not served by any registry): draws QRCoder's module matrix as a WPF DrawingImage.
using System;
using System.Windows;
using System.Windows.Media;

namespace QRCoder.Xaml
{
    /// <summary>A QR code drawn as WPF geometry.</summary>
    public class XamlQRCode : AbstractQRCode, IDisposable
    {
        private const int QuietZone = 4;

        public XamlQRCode(QRCodeData data) : base(data)
        {
        }

        public DrawingImage GetGraphic(int pixelsPerModule, string darkColorHex, string lightColorHex,
            bool drawQuietZones)
        {
            var matrix = QrCodeData.ModuleMatrix;
            var offset = drawQuietZones ? 0 : QuietZone;
            var size = (matrix.Count - 2 * offset) * pixelsPerModule;
            var converter = new BrushConverter();
            var modules = new GeometryGroup();

            for (var y = offset; y < matrix.Count - offset; y++)
            {
                for (var x = offset; x < matrix.Count - offset; x++)
                {
                    if (matrix[y][x])
                    {
                        modules.Children.Add(new RectangleGeometry(new Rect((x - offset) * pixelsPerModule,
                            (y - offset) * pixelsPerModule, pixelsPerModule, pixelsPerModule)));
                    }
                }
            }

            var drawing = new DrawingGroup();
            drawing.Children.Add(new GeometryDrawing((Brush) converter.ConvertFromString(lightColorHex), null,
                new RectangleGeometry(new Rect(0, 0, size, size))));
            drawing.Children.Add(new GeometryDrawing((Brush) converter.ConvertFromString(darkColorHex), null,
                modules));

            return new DrawingImage(drawing);
        }
    }
}

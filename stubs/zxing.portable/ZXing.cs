// Stand-in for zxing.portable's BarcodeFormat and EncodingOptions (not served by NuGet here): the
// members TicketDetailPage.xaml sets.
namespace ZXing
{
    public enum BarcodeFormat
    {
        QR_CODE
    }
}

namespace ZXing.Common
{
    public class EncodingOptions
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }
}

using System.Threading.Tasks;
using ZXing.Net.Mobile.Forms;

namespace NortaTro.Services.Scanning
{
    /// <summary>
    /// Opens the camera scanner page for QR codes and barcodes.
    /// </summary>
    public interface IScanningService
    {
        Task<ZXingScannerPage> ScanQRAsync(string bottomText);

        Task<ZXingScannerPage> ScanBarcodeAsync(string bottomText);

        void IndicateResult(ZXingScannerPage page);
    }
}

// Stand-in for ZXing.Net.Mobile.Forms, which no package registry serves. There is no camera:
// the host hands the scanner the text of a barcode it sees, which is raised as OnScanResult.
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        /// <summary>
        /// The camera sees a barcode with this text; nothing is raised while not scanning.
        /// </summary>
        public void RaiseScanResult(string text)
        {
            if (IsScanning)
            {
                OnScanResult?.Invoke(new Result(text, null, null, BarcodeFormat.CODE_128));
            }
        }
    }

    public class ZXingDefaultOverlay : View
    {
        public string TopText { get; set; }
    }
}

/*
 * Shows a Xamarin.Forms ZXingBarcodeImageView as an Android ImageView holding a bitmap of the
 * encoded barcode. When the element is attached or any of its properties changes, Regenerate
 * builds a BarcodeWriter from the element's options, format and value, then posts the drawing to
 * the main thread. The dispose flag is shared with those posted callbacks, so they skip drawing
 * once disposal has begun.
 */
using System.ComponentModel;
using Android.Graphics;
using Android.Widget;
using ZXing.Mobile;
using DorvoTia.Wallet.Droid;
using ZXing.Net.Mobile.Forms;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ZXingBarcodeImageView), typeof(ZXingBarcodeImageViewRenderer))]
namespace DorvoTia.Wallet.Droid
{
    public class ZXingBarcodeImageViewRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<ZXingBarcodeImageView, ImageView>
    {
        ZXingBarcodeImageView mFormsView;

        ImageView mImageView;

        bool mDisposing;

        public ZXingBarcodeImageViewRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every property change redraws the bitmap, not only changes to barcode properties.
            Regenerate();
            base.OnElementPropertyChanged(sender, e);
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<ZXingBarcodeImageView> e)
        {
            mFormsView = Element;

            // The native ImageView is created once and reused when the renderer is given a new
            // element.
            if (mImageView == null)
            {
                mImageView = new ImageView(Context);
                SetNativeControl(mImageView);
            }

            Regenerate();

            base.OnElementChanged(e);
        }

        protected override void Dispose(bool disposing)
        {
            mDisposing = disposing;
            base.Dispose(disposing);
        }

        void Regenerate()
        {
            // Without a value nothing is drawn, and the previous bitmap stays on screen.
            if (mFormsView?.BarcodeValue != null)
            {
                var writer = new BarcodeWriter();

                if (mFormsView?.BarcodeOptions != null)
                    writer.Options = mFormsView.BarcodeOptions;
                if (mFormsView != null)
                    writer.Format = mFormsView.BarcodeFormat;

                var value = mFormsView != null ? mFormsView.BarcodeValue : string.Empty;

                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    if (!mDisposing)
                    {
                        var bitmap = writer.Write(value);
                        mImageView.SetImageBitmap(bitmap);
                    }
                });
            }
        }
    }
}

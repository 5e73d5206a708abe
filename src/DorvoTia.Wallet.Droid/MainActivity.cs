/*
 * Android entry activity that starts the shared app: it sets up Xamarin.Essentials, Xamarin.Forms,
 * the CarouselView plugin's renderer and ZXing's Forms platform, then loads App. Permission
 * results go to Xamarin.Essentials before the base activity handles them.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace DorvoTia.Wallet.Droid
{
    /// <summary>
    /// Listing these configuration changes stops Android from recreating the activity on rotation,
    /// resizing or a dark-mode switch, so OnCreate and App do not run again.
    /// </summary>
    [Activity(Label = "DorvoTia Wallet", Icon = "@drawable/seelogo", Theme = "@style/Theme.AppCompat.Light.DarkActionBar", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            CarouselView.FormsPlugin.Android.CarouselViewRenderer.Init();
            global::ZXing.Net.Mobile.Forms.Android.Platform.Init();

            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Xamarin.Essentials completes its pending permission requests only from results
            // passed on here.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}

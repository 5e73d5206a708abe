// The stand-in device's start, as Android's MainActivity starts the app: Xamarin.Forms on the stand-in
// platform, the device's services (by their Dependency attributes), new App(); then the screen.
using System;
using DorvoTia.Wallet;

namespace DeviceStandIn
{
    public static class Program
    {
        public static void Main()
        {
            var phone = Phone.Start(() => new App());
            new Screen(phone).Run(Console.In);
        }
    }
}

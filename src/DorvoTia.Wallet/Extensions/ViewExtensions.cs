using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DorvoTia.Wallet.Extensions
{
    public static class ViewExtensions
    {
        /// <summary>
        /// On iOS the page takes the frame's background, so the frame's colour fills the area
        /// around it.
        /// </summary>
        public static void SetBackgroundIfIOS(this Frame frame, Page page)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                page.BackgroundColor = frame.BackgroundColor;
            }
        }

        /// <summary>
        /// Animates from one colour to another, handing each step's colour to the callback.
        /// </summary>
        public static Task<bool> ColorTo(this VisualElement self, Color fromColor, Color toColor, Action<Color> callback, uint length = 250, Easing easing = null)
        {
            Func<double, Color> transform = t =>
                Color.FromRgba(fromColor.R + t * (toColor.R - fromColor.R),
                               fromColor.G + t * (toColor.G - fromColor.G),
                               fromColor.B + t * (toColor.B - fromColor.B),
                               fromColor.A + t * (toColor.A - fromColor.A));

            var taskCompletionSource = new TaskCompletionSource<bool>();
            self.Animate(nameof(ColorTo), transform, callback, 16, length, easing, (value, cancelled) => taskCompletionSource.SetResult(cancelled));
            return taskCompletionSource.Task;
        }
    }
}

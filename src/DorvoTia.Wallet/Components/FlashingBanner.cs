/*
 * Shows a strip whose background cross-fades through a cycle of colours while a row of repeated
 * icons steps rightwards and wraps round. The constructor lays the icons out once, all in the
 * grid's single cell and placed only by TranslationX, then starts a repeating timer. Each tick
 * fades to the next colour and slides every icon one slot, using the tick length as the animation
 * time so the motion reads as continuous.
 */
using System;
using System.Collections.Generic;
using DorvoTia.Wallet.Extensions;
using Xamarin.Forms;

namespace DorvoTia.Wallet.Components
{
    public class FlashingBanner : Grid
    {
        private const uint _animationDuration = 750;
        private int _currentColourIndex;

        /// <summary>
        /// Each icon with the offset it was last sent to, so steps add to that target and not to a
        /// mid-animation position.
        /// </summary>
        private List<Tuple<Image, int>> mSeeLogos;

        public string IconSource { get; set; } = "see_sign.png";
        public int ImageWidth { get; set; } = 24;
        public int ImageHeight { get; set; } = 28;
        public int ImageSpacing { get; set; } = 10;
        /// <summary>
        /// Cycled in order; it must hold at least one colour, since index 0 is read at start.
        /// </summary>
        public List<Color> FlashColours = new List<Color>
                                  {
                                      Color.FromHex("1D9A9C"),
                                      Color.FromHex("851F75"),
                                      Color.FromHex("E60E7D"),
                                      Color.FromHex("FAB116")
                                  };

        public FlashingBanner()
        {
            HeightRequest = 34;
            Padding = 0;
            BackgroundColor = Color.White;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            IsClippedToBounds = true;
            mSeeLogos = new List<Tuple<Image, int>>();

            BuildRepeatingImages();
            SetupAnimationTimer();
        }

        private void BuildRepeatingImages()
        {
            var width = Application.Current.MainPage.Width;
            // A slot is ImageWidth plus ImageSpacing, 34 by default, so the first icon starts at
            // -68, off the left edge.
            var imageTranslation = -2 * (ImageWidth + ImageSpacing);

            Children.Clear();           // just in case...
            // For a page 360 wide the offsets run -68, -34, 0 … 408, which gives fifteen icons.
            while (imageTranslation < width + 2 * (ImageWidth + ImageSpacing))
            {
                var image = new Image
                {
                    Source = IconSource,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    WidthRequest = ImageWidth,
                    HeightRequest = ImageHeight,
                    Margin = new Thickness(0, 4),
                    TranslationX = imageTranslation
                };

                mSeeLogos.Add(new Tuple<Image, int>(image, imageTranslation));
                Children.Add(image);

                imageTranslation += ImageWidth + ImageSpacing;
            }
        }

        private void SetupAnimationTimer()
        {
            BackgroundColor = FlashColours[_currentColourIndex];

            Device.StartTimer(TimeSpan.FromMilliseconds(_animationDuration), () =>
            {
                var oldColour = FlashColours[_currentColourIndex];
                // Wraps to 0 after the last colour.
                _currentColourIndex = _currentColourIndex < FlashColours.Count - 1 ? _currentColourIndex + 1 : 0;
                var newColour = FlashColours[_currentColourIndex];

                this.ColorTo(oldColour, newColour, colour => { BackgroundColor = colour; }, _animationDuration, Easing.CubicInOut);

                var width = Application.Current.MainPage.Width;

                for (var i = 0; i < mSeeLogos.Count; i++)
                {
                    var logo = mSeeLogos[i].Item1;
                    var translation = mSeeLogos[i].Item2 + (ImageWidth + ImageSpacing);

                    // Beyond the right limit the icon jumps back to -68 and is hidden so the jump
                    // goes unseen.
                    if (translation >= width + 2 * (ImageWidth + ImageSpacing))
                    {
                        translation = -2 * (ImageWidth + ImageSpacing);

                        logo.TranslateTo(translation, 0, _animationDuration);
                        logo.IsVisible = false;
                    }
                    else
                    {
                        // A wrapped icon stays hidden at -68 and -34 and shows again from 0.
                        if (translation >= 0)
                            logo.IsVisible = true;

                        logo.TranslateTo(translation, 0, _animationDuration);
                    }

                    mSeeLogos[i] = new Tuple<Image, int>(logo, translation);
                }

                // Returning true keeps the timer repeating; it never stops on its own.
                return true;
            });
        }
    }
}

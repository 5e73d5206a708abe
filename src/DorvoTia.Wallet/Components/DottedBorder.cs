/*
 * Draws a horizontal row of small round BoxView dots, 4 units apart, filling the row's width and
 * cutting off whatever does not fit.
 */
using Xamarin.Forms;

namespace DorvoTia.Wallet.Components
{
    /// <summary>
    /// A dotted horizontal line: a row of small dots, clipped to the width it is given.
    /// </summary>
    public class DottedBorder : StackLayout
    {
        public int DotCount { get; set; } = 60;
        public int DotSize { get; set; } = 2;
        public Color DotColour { get; set; } = Color.FromHex("D8D8D8");

        public DottedBorder()
        {
            Orientation = StackOrientation.Horizontal;
            Spacing = 4;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            // With the defaults, 60 dots × 2 + 59 gaps × 4 = 356 units; on a narrower row,
            // clipping hides the dots past the edge.
            IsClippedToBounds = true;

            // The dots are built once here from the property values at construction; assigning the
            // properties afterwards leaves these children as they are.
            for (var i = 0; i < DotCount; i++)
            {
                Children.Add(new BoxView
                {
                    WidthRequest = DotSize,
                    HeightRequest = DotSize,
                    CornerRadius = DotSize / 2.0,
                    Color = DotColour,
                    VerticalOptions = LayoutOptions.Center
                });
            }
        }
    }
}

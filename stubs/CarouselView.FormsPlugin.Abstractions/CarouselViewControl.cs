// Stand-in for CarouselView.FormsPlugin's CarouselViewControl (not served by NuGet here): the members
// TicketDetailPage.xaml sets, handing the rest on to Xamarin.Forms' own CarouselView.
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class CarouselViewControl : Xamarin.Forms.CarouselView
    {
        public ItemsLayoutOrientation Orientation { get; set; }

        public int InterPageSpacing { get; set; }
    }
}

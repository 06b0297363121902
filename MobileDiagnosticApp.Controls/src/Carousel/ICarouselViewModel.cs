using Xamarin.Forms;

namespace MobileDiagnosticApp.Controls.Carousel
{
    /// <summary>
    /// One page of a CarouselLayout: the view it shows, and its clean-up when the page goes.
    /// </summary>
    public interface ICarouselViewModel
    {
        ContentView View { get; }

        bool IsScrollLocked { get; set; }

        void CleanUp();
    }
}

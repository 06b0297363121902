using Xamarin.Forms;

namespace MobileDiagnosticApp.Controls.Carousel
{
    /// <summary>
    /// Carousel item template: shows the View of the ICarouselViewModel it is bound to.
    /// </summary>
    public class DynamicTemplateLayout : ContentView
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Content = (BindingContext as ICarouselViewModel)?.View;
        }
    }
}

using MobileDiagnosticApp.Views;
using Xamarin.Forms;


namespace MobileDiagnosticApp
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();

            // Registering the route lets Shell navigate to the language page by its type name.
            Routing.RegisterRoute(nameof(LanguagePage), typeof(LanguagePage));
        }

        private static DataTemplate CreateEngineInfoTemplate(int index)
        {
            // The page is built lazily each time the template is used, so each factory captures
            // only its index.
            return new DataTemplate(() => new EngineInfoPage(index));
        }

        private static DataTemplate CreateLiveDataTemplate(int index)
        {
            return new DataTemplate(() => new LiveDataCarouselPage(index));
        }

        private static DataTemplate CreateFaultsTemplate(int index, bool activeFaults)
        {
            return new DataTemplate(() => new FaultsPage(index, activeFaults));
        }

        private static DataTemplate CreateRunHistTemplate(int index)
        {
            return new DataTemplate(() => new RunHistPage(index));
        }

        private static DataTemplate CreateBlankTemplate()
        {
            return new DataTemplate(() =>
            {
                var view = new ContentView();
                // Uses a dynamic resource rather than a fixed colour, so the view follows later
                // changes to the "WhiteBrush" resource. A missing key leaves the default
                // background.
                view.SetDynamicResource(VisualElement.BackgroundColorProperty, "WhiteBrush");
                return view;
            });
        }
    }
}

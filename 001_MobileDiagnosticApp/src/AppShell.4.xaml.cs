using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;
using MobileDiagnosticApp.Controls;
using MobileDiagnosticApp.Views;
using MobileDiagnosticApp.MiddleWare;

namespace MobileDiagnosticApp
{
	[XamlFilePath("AppShell.xaml")]
	public partial class AppShell : Shell
	{
		/// <summary>
		/// Builds a fresh grid for each flyout entry: the label fills the cell and the divider
		/// shares the same cell, pinned to its bottom edge.
		/// </summary>
		private static DataTemplate CreateFlyoutItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var grid = new Grid();
				// Dynamic resources let the look follow the app's resource dictionaries at run
				// time instead of being fixed when the template is built.
				grid.SetDynamicResource(VisualElement.StyleProperty, "FlyoutItemStyle");

				var label = new ExtendedLabel();
				label.SetBinding(Label.TextProperty, "Text");
				label.SetDynamicResource(VisualElement.StyleProperty, "HandsetFontStyle");
				// Set after the style, so this size overrides any font size the style gives.
				label.FontSize = Device.GetNamedSize(NamedSize.Title, label);
				label.VerticalTextAlignment = TextAlignment.Center;
				label.Margin = new Thickness(10);
				grid.Children.Add(label);

				var separator = new BoxView
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.End,
					HeightRequest = 0.3
				};
				// A 0.3-unit high box acts as a thin divider line under each entry.
				separator.SetDynamicResource(BoxView.ColorProperty, "LightGrayForegroundBrush");
				grid.Children.Add(separator);

				return grid;
			});
		}

		private static DataTemplate CreateSessionBrowserTemplate()
		{
			return new DataTemplate(() => new SessionBrowserPage(true));
		}

		private static DataTemplate CreateWhiteContentTemplate()
		{
			return new DataTemplate(() =>
			{
				var content = new ContentView();
				content.SetDynamicResource(VisualElement.BackgroundColorProperty, "WhiteBrush");
				return content;
			});
		}

		private static DataTemplate CreateEngineInfoTemplate()
		{
			return new DataTemplate(() => new EngineInfoPage(1));
		}

		private static DataTemplate CreateLiveDataTemplate()
		{
			return new DataTemplate(() => new LiveDataCarouselPage(1));
		}

		private static DataTemplate CreateActiveFaultsTemplate()
		{
			// The same page type serves both fault lists; true shows active faults, false stored
			// ones.
			return new DataTemplate(() => new FaultsPage(1, true));
		}

		private static DataTemplate CreateStoredFaultsTemplate()
		{
			return new DataTemplate(() => new FaultsPage(1, false));
		}

		private static DataTemplate CreateRunHistoryTemplate()
		{
			return new DataTemplate(() => new RunHistPage(1));
		}
	}
}

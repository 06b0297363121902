/*
 * Builds the app's Shell navigation in code when the shell is constructed. After the XAML loads,
 * the constructor replaces the flyout header, item, menu item and footer templates with ones made
 * here. It then gives the maintenance content, and each of the five tabs of the four engine items,
 * a DataTemplate that creates its page, passing the engine pages a 1-based engine number. The
 * header template looks up fixed resources first in the shell's own Resources and then in the
 * application's. A route for the language page is registered, and last the binding context is set
 * to a new MainShellViewModel, whose properties the header binds to.
 */
using Xamarin.Forms;
using MobileDiagnosticApp.Views;
using Xamarin.Forms.Xaml;
using MobileDiagnosticApp.Globalization;
using System.Runtime.CompilerServices;
using Plugin.Connectivity;
using MobileDiagnosticApp.Core;
using Xamarin.Essentials;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MobileDiagnosticApp.Controls;
using MobileDiagnosticApp.Cloud;
using Rg.Plugins.Popup.Services;
using GenericDataAccess;
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.ViewModels;
using RealmDAL;
using Plugin.Media;
using Xamarin.Forms.Xaml.Diagnostics;

#pragma warning disable CA1416

namespace MobileDiagnosticApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        public AppShell ()
        {
            // Must run first, because the XAML loader is what assigns the named items used below,
            // such as MaintenanceContent and StbdItem.
            InitializeComponent ();

            // Passing this lets the loader find resources on the shell before falling back to the
            // application. A new loader and a new header layout are made each time the template is
            // instantiated.
            FlyoutHeaderTemplate = new DataTemplate(() => new FlyoutHeaderTemplateLoader { parentValues = new object[] { this } }.LoadDataTemplate());
            ItemTemplate = CreateFlyoutItemTemplate();
            MenuItemTemplate = CreateMenuItemTemplate();
            FlyoutFooterTemplate = CreateBlankTemplate();
            MaintenanceContent.ContentTemplate = CreateSessionBrowserTemplate();

            // Each engine item holds, in this order, the engine info, live data, active faults,
            // logged faults and run history tabs of engine 1 to 4.
            var engineItems = new[] { StbdItem, PortItem, StbdCenterItem, PortCenterItem };
            // index runs from 1 to 4 and selects engineItems[index - 1], so each page gets the
            // engine number rather than the array position. For example, PortItem is at position 1
            // and builds its pages with 2. Each engine item needs at least five tabs, each with a
            // content at position 0, or the indexing throws.
            for (int index = 1; index <= engineItems.Length; index++)
            {
                var tabs = engineItems[index - 1].Items;
                tabs[0].Items[0].ContentTemplate = CreateEngineInfoTemplate(index);
                tabs[1].Items[0].ContentTemplate = CreateLiveDataTemplate(index);
                tabs[2].Items[0].ContentTemplate = CreateFaultsTemplate(index, true);
                tabs[3].Items[0].ContentTemplate = CreateFaultsTemplate(index, false);
                tabs[4].Items[0].ContentTemplate = CreateRunHistTemplate(index);
            }

            Routing.RegisterRoute(nameof(LanguagePage), typeof(LanguagePage));
            // Set after the templates are assigned, so the header's UserGreeting, UserEmail and
            // IsUserLoggedIn bindings take their values from this view model once it arrives.
            BindingContext = new MainShellViewModel ();
        }

        private sealed partial class FlyoutHeaderTemplateLoader
        {
            /// <summary>
            /// Searched in order by FindStaticResource; entries that are not VisualElements are
            /// skipped.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Builds the header as a vertical stack with no spacing: logo, greeting, email and a
            /// thin separator.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var headerLayout = new StackLayout();
                headerLayout.Spacing = 0d;

                var logoImage = new TintedSvgCachedImage();
                logoImage.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://MobileDiagnosticApp.Resources.MercuryDiagnosticAppLogo.svg"));
                // Tint and background are dynamic resources and follow later changes to those
                // keys, unlike the text colour and style below, which are read once when the
                // header is built.
                logoImage.SetDynamicResource(TintedSvgCachedImage.TintColorProperty, "BlackBrush");
                logoImage.SetDynamicResource(VisualElement.BackgroundColorProperty, "WhiteBrush");
                logoImage.HeightRequest = 100d;
                headerLayout.Children.Add(logoImage);

                var greetingLabel = new ExtendedLabel();
                greetingLabel.SetBinding(Label.TextProperty, new Binding("UserGreeting"));
                greetingLabel.HorizontalOptions = LayoutOptions.Center;
                greetingLabel.VerticalOptions = LayoutOptions.End;
                // Set as a local value, so it takes precedence over any TextColor setter in the
                // style assigned below; the font size of 15 works the same way.
                greetingLabel.SetValue(Label.TextColorProperty, (Color)FindStaticResource("LightGrayForegroundBrush"));
                greetingLabel.SetValue(Label.FontSizeProperty, 15d);
                greetingLabel.Style = (Style)FindStaticResource("HandsetFontStyle");
                headerLayout.Children.Add(greetingLabel);

                var emailLabel = new ExtendedLabel();
                emailLabel.SetBinding(Label.TextProperty, new Binding("UserEmail"));
                // The email line is hidden whenever IsUserLoggedIn is false, while the greeting
                // always shows.
                emailLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUserLoggedIn"));
                emailLabel.HorizontalOptions = LayoutOptions.Center;
                emailLabel.VerticalOptions = LayoutOptions.End;
                emailLabel.SetValue(Label.TextColorProperty, (Color)FindStaticResource("LightGrayForegroundBrush"));
                emailLabel.SetValue(Label.FontSizeProperty, 15d);
                emailLabel.Style = (Style)FindStaticResource("HandsetFontStyle");
                headerLayout.Children.Add(emailLabel);

                var separator = new BoxView();
                separator.HorizontalOptions = LayoutOptions.FillAndExpand;
                separator.VerticalOptions = LayoutOptions.End;
                // A height of 0.3 units draws a hairline rule under the header.
                separator.HeightRequest = 0.3d;
                separator.SetDynamicResource(BoxView.ColorProperty, "LightGrayForegroundBrush");
                headerLayout.Children.Add(separator);

                return headerLayout;
            }

            /// <summary>
            /// Returns the first match found in the Resources of parentValues, in order. If none
            /// has the key, it reads Application.Current.Resources, whose indexer throws when the
            /// key is missing there too.
            /// </summary>
            private object FindStaticResource(string key)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                    {
                        return value;
                    }
                }

                return Application.Current.Resources[key];
            }
        }

        #region FlyoutItemTemplate

        /// <summary>
        /// Each flyout item shows its Title in a label with the Title named font size and a 10-unit
        /// margin. The label and separator share the grid's single cell, so the bottom-aligned
        /// separator runs along the lower edge of the item.
        /// </summary>
        private DataTemplate CreateFlyoutItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var flyoutItemLabel = new MobileDiagnosticApp.Controls.ExtendedLabel
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                    Margin = 10
                };
                flyoutItemLabel.SetBinding(Label.TextProperty, "Title");
                flyoutItemLabel.SetDynamicResource(VisualElement.StyleProperty, "HandsetFontStyle");

                var separator = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    HeightRequest = 0.3
                };
                separator.SetDynamicResource(BoxView.ColorProperty, "LightGrayForegroundBrush");

                var flyoutMenuDetail = new Grid()
                {
                    Children =
                    {
                        flyoutItemLabel,
                        separator
                    }
                };
                flyoutMenuDetail.SetDynamicResource(VisualElement.StyleProperty, "FlyoutItemStyle");

                return flyoutMenuDetail;
            });
        }

        #endregion

        /// <summary>
        /// Uses the same layout as the flyout item template but binds to the menu item's Text
        /// instead of Title.
        /// </summary>
        private static DataTemplate CreateMenuItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.SetDynamicResource(VisualElement.StyleProperty, "FlyoutItemStyle");

                var label = new ExtendedLabel();
                label.SetBinding(Label.TextProperty, "Text");
                label.SetDynamicResource(VisualElement.StyleProperty, "HandsetFontStyle");
                // The explicit font size is a local value, so it overrides any FontSize set by
                // HandsetFontStyle.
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
                separator.SetDynamicResource(BoxView.ColorProperty, "LightGrayForegroundBrush");
                grid.Children.Add(separator);

                return grid;
            });
        }

        private static DataTemplate CreateSessionBrowserTemplate()
        {
            // The maintenance page is created only when the shell instantiates this template, not
            // at construction.
            return new DataTemplate(() => new SessionBrowserPage(true));
        }

        private static DataTemplate CreateEngineInfoTemplate(int index)
        {
            // The lambda captures index, so each engine's template creates pages with its own
            // number.
            return new DataTemplate(() => new EngineInfoPage(index));
        }

        private static DataTemplate CreateLiveDataTemplate(int index)
        {
            return new DataTemplate(() => new LiveDataCarouselPage(index));
        }

        /// <summary>
        /// activeFaults is true for the active faults tab and false for the logged faults tab, so
        /// both tabs use the same page type.
        /// </summary>
        private static DataTemplate CreateFaultsTemplate(int index, bool activeFaults)
        {
            return new DataTemplate(() => new FaultsPage(index, activeFaults));
        }

        private static DataTemplate CreateRunHistTemplate(int index)
        {
            return new DataTemplate(() => new RunHistPage(index));
        }

        /// <summary>
        /// The footer is an empty ContentView whose background follows the WhiteBrush dynamic
        /// resource.
        /// </summary>
        private static DataTemplate CreateBlankTemplate()
        {
            return new DataTemplate(() =>
            {
                var view = new ContentView();
                view.SetDynamicResource(VisualElement.BackgroundColorProperty, "WhiteBrush");
                return view;
            });
        }
    }
}

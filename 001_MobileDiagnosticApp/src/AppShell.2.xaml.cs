namespace MobileDiagnosticApp
{
    using MobileDiagnosticApp.Controls;
    using Xamarin.Forms;

    public partial class AppShell : Shell
    {
        private sealed partial class m
        {
            internal object LoadDataTemplate()
            {
                var headerLayout = new StackLayout();
                // With zero spacing, the separator sits directly under the labels.
                headerLayout.Spacing = 0d;

                var logoImage = new TintedSvgCachedImage();
                logoImage.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://MobileDiagnosticApp.Resources.MercuryDiagnosticAppLogo.svg"));
                logoImage.SetDynamicResource(TintedSvgCachedImage.TintColorProperty, "BlackBrush");
                logoImage.SetDynamicResource(VisualElement.BackgroundColorProperty, "WhiteBrush");
                logoImage.HeightRequest = 100d;
                headerLayout.Children.Add(logoImage);

                var greetingLabel = new ExtendedLabel();
                greetingLabel.SetBinding(Label.TextProperty, new Binding("UserGreeting"));
                greetingLabel.HorizontalOptions = LayoutOptions.Center;
                greetingLabel.VerticalOptions = LayoutOptions.End;
                // The colour is read once from a static resource, so it will not follow a later
                // theme change. The dynamic resources on the logo and separator do follow it. The
                // cast fails if the resource is not a Color.
                greetingLabel.SetValue(Label.TextColorProperty, (Color)FindStaticResource("LightGrayForegroundBrush"));
                greetingLabel.SetValue(Label.FontSizeProperty, 15d);
                // Values set directly on the label take precedence over the style's setters, so
                // the colour and size above still apply.
                greetingLabel.Style = (Style)FindStaticResource("HandsetFontStyle");
                headerLayout.Children.Add(greetingLabel);

                var emailLabel = new ExtendedLabel();
                emailLabel.SetBinding(Label.TextProperty, new Binding("UserEmail"));
                // The e-mail line is hidden unless IsUserLoggedIn is true on the inherited
                // BindingContext.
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
                separator.HeightRequest = 0.3d;
                separator.SetDynamicResource(BoxView.ColorProperty, "LightGrayForegroundBrush");
                headerLayout.Children.Add(separator);

                return headerLayout;
            }

            private object FindStaticResource(string key)
            {
                // Ancestors are searched in the order they appear in parentValues. The first
                // element whose own Resources holds the key wins.
                foreach (object parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                    {
                        return value;
                    }
                }

                // If no ancestor has the key, the application resources are used. Their indexer
                // throws KeyNotFoundException for a missing key.
                return Application.Current.Resources[key];
            }
        }
    }
}

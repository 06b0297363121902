/*
 * Builds the session detail screen in code and binds it to the DisplaySession it receives. A
 * 14-row grid holds a "last connected" header, four engine rows with 1-unit dividers between them,
 * a star-sized filler row and an Edit button bound to EditCommand. Each engine row takes its
 * visibility and values from properties named "Eng" plus its number. Its two icon buttons send
 * that number to the faults and run-history commands.
 */
using System.Runtime.CompilerServices;
using MobileDiagnosticApp.Controls;
using MobileDiagnosticApp.Globalization;
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionDetailPage : BasePage
    {
        public SessionDetailPage(DisplaySession session)
        {
            // Every binding path created here is resolved against the session assigned below.
            InitializeComponent();

            BindingContext = session;
        }

        /// <summary>
        /// Rows 0–1 are the header, odd rows 3–9 are engines, even rows 2–12 are dividers, row 11
        /// takes the leftover height and row 13 is the Edit button.
        /// </summary>
        private void InitializeComponent()
        {
            var labelStyle = new Style(typeof(ExtendedLabel))
            {
                BasedOn = (Style)Application.Current.Resources["HandsetFontStyle"]
            };
            Resources = new ResourceDictionary();
            Resources.Add(labelStyle);

            var layout = new Grid();
            var rowHeights = new[]
            {
                GridLength.Auto, GridLength.Auto, new GridLength(1),
                GridLength.Auto, new GridLength(1),
                GridLength.Auto, new GridLength(1),
                GridLength.Auto, new GridLength(1),
                GridLength.Auto, new GridLength(1),
                GridLength.Star, new GridLength(1),
                GridLength.Auto
            };
            foreach (var height in rowHeights)
            {
                layout.RowDefinitions.Add(new RowDefinition { Height = height });
            }

            var lastConnectedLabel = new ExtendedLabel { Text = Translate("LastConnected", ":") };
            lastConnectedLabel.FontSize = Device.GetNamedSize(NamedSize.Body, lastConnectedLabel);
            lastConnectedLabel.Margin = new Thickness(10, 0);
            layout.Children.Add(lastConnectedLabel);

            var connectionDateLabel = new ExtendedLabel();
            Grid.SetRow(connectionDateLabel, 1);
            connectionDateLabel.SetBinding(Label.TextProperty, "ConnectionDate");
            connectionDateLabel.FontSize = Device.GetNamedSize(NamedSize.Body, connectionDateLabel);
            connectionDateLabel.Margin = new Thickness(10, 0);
            layout.Children.Add(connectionDateLabel);

            layout.Children.Add(CreateDivider(2, null));
            layout.Children.Add(CreateEngineRow(3, 1, "Stbd"));
            layout.Children.Add(CreateDivider(4, null));
            layout.Children.Add(CreateEngineRow(5, 2, "Port"));
            layout.Children.Add(CreateDivider(6, "Eng2Active"));
            layout.Children.Add(CreateEngineRow(7, 3, "StbdCenter"));
            layout.Children.Add(CreateDivider(8, "Eng3Active"));
            layout.Children.Add(CreateEngineRow(9, 4, "PortCenter"));
            layout.Children.Add(CreateDivider(10, "Eng4Active"));
            layout.Children.Add(CreateDivider(12, null));

            var editButton = new TapGestureGrid();
            Grid.SetRow(editButton, 13);
            editButton.SetBinding(TapGestureGrid.CommandProperty, "EditCommand");
            editButton.HeightRequest = 50;

            var editLabel = new ExtendedLabel { Text = Translate("Edit", null, true) };
            editLabel.FontSize = Device.GetNamedSize(NamedSize.Title, editLabel);
            editLabel.SetDynamicResource(Label.TextColorProperty, "BlackBrush");
            editLabel.HorizontalOptions = LayoutOptions.Center;
            editLabel.VerticalOptions = LayoutOptions.Center;
            editButton.Children.Add(editLabel);
            layout.Children.Add(editButton);

            Content = layout;
        }

        /// <summary>
        /// For engineNumber 3, this binds to Eng3Active, Eng3Hours, Eng3Cal and Eng3Serial, and the
        /// command parameter is "3".
        /// </summary>
        private static Grid CreateEngineRow(int row, int engineNumber, string titleKey)
        {
            var engine = "Eng" + engineNumber;
            // The invariant culture keeps the parameter as plain ASCII digits on any device
            // locale.
            var parameter = engineNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);

            var engineGrid = new Grid();
            Grid.SetRow(engineGrid, row);
            engineGrid.Margin = new Thickness(10, 0);
            // The whole row, buttons included, is hidden while the EngNActive property is false.
            engineGrid.SetBinding(VisualElement.IsVisibleProperty, engine + "Active");

            var details = new StackLayout { HorizontalOptions = LayoutOptions.Start };
            var titleLabel = new ExtendedLabel { Text = Translate(titleKey, null) };
            titleLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, titleLabel);
            details.Children.Add(titleLabel);
            details.Children.Add(CreateValueLabel(engine + "Hours"));
            details.Children.Add(CreateValueLabel(engine + "Cal"));
            details.Children.Add(CreateValueLabel(engine + "Serial"));
            engineGrid.Children.Add(details);

            var actions = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            // The parameter is a fixed value rather than a binding, so both buttons always send
            // this row's number.
            actions.Children.Add(CreateActionButton("ViewFaultsCommand", parameter, "fault.png"));
            actions.Children.Add(CreateActionButton("ViewRunHistCommand", parameter, "runhist.png"));
            engineGrid.Children.Add(actions);

            return engineGrid;
        }

        private static ExtendedLabel CreateValueLabel(string path)
        {
            var label = new ExtendedLabel();
            label.SetBinding(Label.TextProperty, path);
            label.FontSize = Device.GetNamedSize(NamedSize.Body, label);
            return label;
        }

        private static TapGestureGrid CreateActionButton(string commandPath, string parameter, string icon)
        {
            var button = new TapGestureGrid();
            button.SetBinding(TapGestureGrid.CommandProperty, commandPath);
            button.SetValue(TapGestureGrid.CommandParameterProperty, parameter);

            var image = new Image
            {
                Source = icon,
                WidthRequest = 35,
                Margin = new Thickness(5)
            };
            // The tint color is read once, so unlike the dividers' dynamic resource it won't
            // follow later changes to BlackBrush.
            image.SetValue(TintImageEffect.TintColorProperty, (Color)Application.Current.Resources["BlackBrush"]);
            button.Children.Add(image);

            return button;
        }

        private static BoxView CreateDivider(int row, string visiblePath)
        {
            var divider = new BoxView();
            Grid.SetRow(divider, row);
            divider.SetDynamicResource(VisualElement.BackgroundColorProperty, "BlackBrush");
            divider.HeightRequest = 1;
            // A null path leaves the divider always visible, as for rows 2, 4 and 12.
            if (visiblePath != null)
            {
                divider.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
            }
            return divider;
        }

        /// <summary>
        /// Append and UpperValue are set only when asked for, so the extension's own defaults apply
        /// otherwise.
        /// </summary>
        private static string Translate(string key, string append, bool upper = false)
        {
            var extension = new TranslateExtension { Text = key };
            if (append != null)
            {
                extension.Append = append;
            }
            if (upper)
            {
                extension.UpperValue = true;
            }
            return extension.ProvideValue(null);
        }
    }
}

using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileDiagnosticApp.ViewModels;
using MobileDiagnosticApp.Globalization;
using MobileDiagnosticApp.Controls;
using GenericDataAccess.Models;
using MobileDiagnosticApp.Controls.Converters;
using MobileDiagnosticApp.Services;

namespace MobileDiagnosticApp.Views
{
    public partial class LiveDataSelectionPage : BasePage
    {
        /// <summary>
        /// Builds the page in code instead of loading XAML, so the private InitializeComponent
        /// below is what the constructor runs.
        /// </summary>
        public LiveDataSelectionPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "InverseBooleanConverter", new InverseBooleanConverter() },
                { "TextFontSizeLarge", new OnIdiom<double> { Phone = 20d, Tablet = 25d } },
                { "TextFontSizeMedium", new OnIdiom<double> { Phone = 16d, Tablet = 20d } },
                { "TextFontSizeSmall", new OnIdiom<double> { Phone = 13d, Tablet = 16d } },
                { "TextMargin", new OnIdiom<Thickness> { Phone = new Thickness(0d, -3d), Tablet = new Thickness(0d, -5d) } },
                { "ImageSize", new OnIdiom<double> { Phone = 30d, Tablet = 37d } },
                { "CheckBoxSizeLarge", new OnIdiom<double> { Phone = 25d, Tablet = 33d } },
                { "CheckBoxSizeSmall", new OnIdiom<double> { Phone = 17d, Tablet = 25d } }
            };
            SetDynamicResource(BackgroundColorProperty, "WhiteBrush");

            var rootLayout = new StackLayout
            {
                Padding = new Thickness(10d, 5d),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Header with the selection hint and the remaining selections counter
            var headerGrid = new Grid();
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var infoLabel = new ExtendedLabel
            {
                Text = Translate(new TranslateExtension { Text = "SensorSelectInfo", Prepend = "*" }),
                Margin = new Thickness(10d, 0d),
                VerticalOptions = LayoutOptions.Center
            };
            infoLabel.SetDynamicResource(Label.TextColorProperty, "BlackBrush");
            infoLabel.SetDynamicResource(Label.FontSizeProperty, "TextFontSizeMedium");
            infoLabel.SetDynamicResource(StyleProperty, "HandsetFontStyle");
            headerGrid.Children.Add(infoLabel);

            var counterLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(5d)
            };
            Grid.SetColumn(counterLayout, 1);

            var sensorsLabel = new ExtendedLabel
            {
                Text = Translate(new TranslateExtension { Text = "Sensors" }),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            sensorsLabel.SetDynamicResource(Label.TextColorProperty, "LighterGrayBrush");
            sensorsLabel.SetDynamicResource(Label.FontSizeProperty, "TextFontSizeMedium");
            sensorsLabel.SetDynamicResource(StyleProperty, "HandsetFontStyle");
            counterLayout.Children.Add(sensorsLabel);

            var remainingLabel = new ExtendedLabel
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            remainingLabel.SetBinding(Label.TextProperty, "RemainingSelectionsText", BindingMode.TwoWay);
            remainingLabel.SetBinding(Label.TextColorProperty, "RemainingSelectionsColor", BindingMode.TwoWay);
            remainingLabel.SetDynamicResource(Label.FontSizeProperty, "TextFontSizeMedium");
            remainingLabel.SetDynamicResource(StyleProperty, "HandsetFontStyle");
            counterLayout.Children.Add(remainingLabel);

            headerGrid.Children.Add(counterLayout);
            rootLayout.Children.Add(headerGrid);

            var headerSeparator = new BoxView
            {
                HeightRequest = 1d,
                VerticalOptions = LayoutOptions.End
            };
            headerSeparator.SetDynamicResource(BoxView.ColorProperty, "LighterGrayBrush");
            rootLayout.Children.Add(headerSeparator);

            // Sensor list
            var dataList = new DragDropListView(ListViewCachingStrategy.RetainElement)
            {
                SeparatorColor = Color.Maroon
            };
            dataList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Options");
            dataList.SetDynamicResource(BackgroundColorProperty, "WhiteBrush");

            var itemTemplate = new DataTemplate();
            var itemTemplateLoader = new DataListItemTemplate();
            itemTemplateLoader.parentValues = new object[] { itemTemplate, dataList, rootLayout, this };
            itemTemplateLoader.root = this;
            ((Xamarin.Forms.Internals.IDataTemplate)itemTemplate).LoadTemplate = itemTemplateLoader.LoadDataTemplate;
            dataList.ItemTemplate = itemTemplate;
            rootLayout.Children.Add(dataList);

            var footerSeparator = new BoxView
            {
                HeightRequest = 1d
            };
            footerSeparator.SetDynamicResource(BackgroundColorProperty, "BlackBrush");
            rootLayout.Children.Add(footerSeparator);

            // Delete and done buttons, shown while a deletion is possible
            var buttonGrid = new Grid
            {
                Margin = new Thickness(0d),
                Padding = new Thickness(0d),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            buttonGrid.SetBinding(IsVisibleProperty, "DeleteVisible");
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var deleteButton = new TapGestureGrid
            {
                HeightRequest = 50d,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(deleteButton, 0);
            deleteButton.SetBinding(TapGestureGrid.CommandProperty, "DeleteCommand");
            deleteButton.SetBinding(IsVisibleProperty, "DeleteVisible");
            deleteButton.Children.Add(CreateButtonLabel("Delete"));
            buttonGrid.Children.Add(deleteButton);

            var doneButton = new TapGestureGrid
            {
                HeightRequest = 50d,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(doneButton, 1);
            doneButton.SetBinding(TapGestureGrid.CommandProperty, "DoneCommand");
            doneButton.Children.Add(CreateButtonLabel("Done"));
            buttonGrid.Children.Add(doneButton);

            rootLayout.Children.Add(buttonGrid);

            // Single done button, shown while no deletion is possible
            var singleDoneButton = new TapGestureGrid
            {
                HeightRequest = 50d,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            singleDoneButton.SetBinding(TapGestureGrid.CommandProperty, "DoneCommand");
            singleDoneButton.SetBinding(IsVisibleProperty, new Binding("DeleteVisible", converter: (IValueConverter)Resources["InverseBooleanConverter"]));
            singleDoneButton.Children.Add(CreateButtonLabel("Done"));
            rootLayout.Children.Add(singleDoneButton);

            EngineDataSelectionContentView = this;
            DataList = dataList;

            Content = rootLayout;
        }

        private ExtendedLabel CreateButtonLabel(string textKey)
        {
            var label = new ExtendedLabel
            {
                Text = Translate(new TranslateExtension { Text = textKey, UpperValue = true }),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };
            label.SetDynamicResource(StyleProperty, "HandsetFontStyle");
            // Runs after the style is applied so that this size takes precedence over any font
            // size the style sets.
            label.FontSize = Device.GetNamedSize(NamedSize.Title, label);
            return label;
        }

        private static string Translate(TranslateExtension translation)
        {
            // Passes null as the service provider, so this works only while TranslateExtension
            // ignores it.
            return (string)((IMarkupExtension)translation).ProvideValue(null);
        }
    }
}

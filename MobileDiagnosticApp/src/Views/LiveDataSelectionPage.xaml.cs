/*
 * Builds in code a page for picking live-data items from the view model's Options list, each row
 * showing a checkbox, a Text line and a Uom line. Tapping a row or its checkbox runs the view
 * model's CheckTapCommand with that item, while the header counter and the Delete/Done buttons
 * follow the RemainingSelections and DeleteVisible bindings. The row template is loaded lazily by
 * a nested loader that resolves resources and the page itself by searching the objects handed to
 * it. When the page disappears it saves the active sensors unless the view model reports the page
 * deleted, then drops its view model and content.
 */
namespace MobileDiagnosticApp.Views
{
    using MobileDiagnosticApp.ViewModels;
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System.CodeDom.Compiler;
    using System.Runtime.CompilerServices;
    using MobileDiagnosticApp.Globalization;
    using MobileDiagnosticApp.Controls;
    using MobileDiagnosticApp.Controls.Converters;
    using Xamarin.Essentials;
    using Xamarin.Forms.Internals;

    [XamlFilePath("Views/LiveDataSelectionPage.xaml")]
    public partial class LiveDataSelectionPage : BasePage
    {
        /// <summary>
        /// Created by the page-number constructor and used as BindingContext; set to null in
        /// OnDisappearing.
        /// </summary>
        private LiveDataSelectionViewModel _vm;
        /// <summary>
        /// Assigned only at the end of InitializeComponent, so it is null until that has run.
        /// </summary>
        private DragDropListView DataList;
        private LiveDataSelectionPage EngineDataSelectionContentView;

        /// <summary>
        /// Subscribing to ItemSelected has to follow InitializeComponent, because DataList is null
        /// before it; the page number is passed straight to the view model.
        /// </summary>
        public LiveDataSelectionPage(int page)
        {
            _vm = new LiveDataSelectionViewModel(page);
            this.BindingContext = _vm;
            this.InitializeComponent();
            this.DataList.ItemSelected += DataList_ItemSelected;
        }

        /// <summary>
        /// Clearing SelectedItem lets the same row be tapped again, and it raises ItemSelected a
        /// second time with a null item.
        /// </summary>
        private void DataList_ItemSelected(Object sender, SelectedItemChangedEventArgs e)
        {
            // Ends that second, null-item call so the command runs only once per tap.
            if (e.SelectedItem == null)
            {
                return;
            }
            _vm.CheckTapCommand.Execute(e.SelectedItem);

            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Saving happens while _vm is still set; the references are cleared only after the base
        /// handler has run.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (_vm != null && !_vm.PageDeleted)
            {
                _vm.SaveActiveSensors(true);
            }
            base.OnDisappearing();
            _vm = null;
            Content = null;
            GC.Collect();
        }

        /// <summary>
        /// Builds the same tree without a view model, BindingContext or ItemSelected handler, so
        /// the bindings have no source.
        /// </summary>
        public LiveDataSelectionPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resources are filled first because later steps read them: the single Done button takes
        /// InverseBooleanConverter from them, and the row template's resource lookup searches this
        /// page's dictionary.
        /// </summary>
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
            // The item template finds this page by name, as XAML would register it.
            NameScope.SetNameScope(this, new NameScope());
            NameScope.GetNameScope(this).RegisterName("EngineDataSelectionContentView", this);
            DataList = dataList;

            Content = rootLayout;
        }

        /// <summary>
        /// The label is input-transparent so taps reach the surrounding TapGestureGrid and its
        /// command.
        /// </summary>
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
            // A local FontSize takes precedence over the size from the HandsetFontStyle style.
            label.FontSize = Device.GetNamedSize(NamedSize.Title, label);
            return label;
        }

        /// <summary>
        /// The markup extension is used directly outside XAML, so no service provider is passed.
        /// </summary>
        private static string Translate(TranslateExtension translation)
        {
            return translation.ProvideValue(null);
        }

        private sealed partial class DataListItemTemplate
        {
            /// <summary>
            /// Holds the template, list, root layout and page in that order; both lookups scan it
            /// in this order and return the first match.
            /// </summary>
            internal object[] parentValues;
            internal LiveDataSelectionPage root;

            /// <summary>
            /// Runs each time the list's template needs a new cell and returns a fresh one. Column
            /// 0 is 40 wide and holds the checkbox across both rows; the name is in row 0 and the
            /// unit in row 1.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new DragDropViewCell();

                var rowGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent
                };
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                rowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                rowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var checkBoxGrid = new Grid();
                Grid.SetColumn(checkBoxGrid, 0);
                Grid.SetRowSpan(checkBoxGrid, 2);
                Grid.SetRow(checkBoxGrid, 0);
                checkBoxGrid.VerticalOptions = LayoutOptions.Center;
                checkBoxGrid.HorizontalOptions = LayoutOptions.Center;

                var tapGesture = new TapGestureRecognizer();
                // The command's source is the page found by name, so the path reaches the view
                // model through the page's BindingContext. The parameter "." is the row's own
                // item, which makes this the same call DataList_ItemSelected makes.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.CheckTapCommand", source: FindReference("EngineDataSelectionContentView")));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                checkBoxGrid.GestureRecognizers.Add(tapGesture);

                // Each of the four boxes shows only while its flag is false. An unchecked, enabled
                // row shows the large black box with a small white one inside, drawn as an
                // outline. A disabled row also shows the gray pair. A checked row hides the black
                // pair and shows the green check instead.
                checkBoxGrid.Children.Add(CreateCheckBoxPart("CheckBoxSizeLarge", true, 5, "BlackBrush", "Checked"));
                checkBoxGrid.Children.Add(CreateCheckBoxPart("CheckBoxSizeSmall", false, 3, "WhiteBrush", "Checked"));
                checkBoxGrid.Children.Add(CreateCheckBoxPart("CheckBoxSizeLarge", false, 5, "LighterGrayBrush", "Enabled"));
                checkBoxGrid.Children.Add(CreateCheckBoxPart("CheckBoxSizeSmall", false, 3, "WhiteBrush", "Enabled"));

                var checkImage = new Image
                {
                    Source = ImageSource.FromFile("GreenCheck.png"),
                    InputTransparent = true
                };
                checkImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("Checked"));
                checkImage.SetDynamicResource(VisualElement.HeightRequestProperty, "ImageSize");
                checkImage.SetDynamicResource(VisualElement.WidthRequestProperty, "ImageSize");
                checkImage.HorizontalOptions = LayoutOptions.Center;
                checkImage.VerticalOptions = LayoutOptions.Center;
                checkBoxGrid.Children.Add(checkImage);

                rowGrid.Children.Add(checkBoxGrid);

                var nameLabel = new ExtendedLabel();
                Grid.SetColumn(nameLabel, 1);
                Grid.SetRow(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Text"));
                nameLabel.SetDynamicResource(Label.TextColorProperty, "BlackBrush");
                nameLabel.SetDynamicResource(Label.FontSizeProperty, "TextFontSizeLarge");
                nameLabel.SetDynamicResource(View.MarginProperty, "TextMargin");
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "HandsetFontStyle");
                nameLabel.VerticalOptions = LayoutOptions.Center;
                nameLabel.HorizontalOptions = LayoutOptions.Start;
                rowGrid.Children.Add(nameLabel);

                var unitLabel = new ExtendedLabel();
                Grid.SetColumn(unitLabel, 1);
                Grid.SetRow(unitLabel, 1);
                unitLabel.SetBinding(Label.TextProperty, new Binding("Uom"));
                unitLabel.SetDynamicResource(Label.TextColorProperty, "LighterGrayBrush");
                unitLabel.SetDynamicResource(Label.FontSizeProperty, "TextFontSizeSmall");
                unitLabel.SetDynamicResource(View.MarginProperty, "TextMargin");
                unitLabel.SetDynamicResource(VisualElement.StyleProperty, "HandsetFontStyle");
                unitLabel.VerticalOptions = LayoutOptions.Center;
                unitLabel.HorizontalOptions = LayoutOptions.Start;
                rowGrid.Children.Add(unitLabel);

                cell.View = rowGrid;
                return cell;
            }

            /// <summary>
            /// Every box ignores input so the tap goes to the checkBoxGrid recogniser. Only a box
            /// with dynamicWidth keeps its width in step with the resource.
            /// </summary>
            private BoxView CreateCheckBoxPart(string sizeKey, bool dynamicWidth, double cornerRadius, string colorKey, string hiddenWhenPath)
            {
                var box = new BoxView();
                box.SetDynamicResource(VisualElement.HeightRequestProperty, sizeKey);
                if (dynamicWidth)
                {
                    box.SetDynamicResource(VisualElement.WidthRequestProperty, sizeKey);
                }
                else
                {
                    // The width is read once when the row is built, so it will not follow later
                    // theme changes. The sizes are OnIdiom values, which convert to the phone or
                    // tablet size; the cast throws for any other resource.
                    box.WidthRequest = (OnIdiom<double>)FindStaticResource(sizeKey);
                }
                box.CornerRadius = new CornerRadius(cornerRadius);
                box.InputTransparent = true;
                box.HorizontalOptions = LayoutOptions.Center;
                box.VerticalOptions = LayoutOptions.Center;
                box.SetDynamicResource(BoxView.ColorProperty, colorKey);
                // The inverse converter makes the box visible exactly while the bound flag is
                // false.
                box.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding(hiddenWhenPath, converter: (IValueConverter)FindStaticResource("InverseBooleanConverter")));
                return box;
            }

            /// <summary>
            /// Looks in each VisualElement's Resources in parentValues order, then in the
            /// application's resources, and throws if the key is in neither.
            /// </summary>
            private object FindStaticResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }

                // Application.Current may be null, so the null-conditional access makes this
                // fallback be skipped rather than fail.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return applicationValue;

                throw new InvalidOperationException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// The page entry resolves the name through the scope registered in
            /// InitializeComponent. Without that registration, loading a row throws here.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is Element element && element.FindByName(name) is object found)
                        return found;
                }

                throw new InvalidOperationException($"Can not find the object referenced by {name}");
            }
        }
    }
}

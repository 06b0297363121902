/*
 * Shows live-data pages in a swipeable carousel, with indicator dots below it and two tap footers
 * at the bottom, all bound by property name to a LiveDataViewModel built from the engine id. The
 * constructor sets that view model as the binding context before BuildUi, so every SetBinding
 * resolves against it. BuildUi must run BuildUiGrid first, because every other builder's view is
 * added to _baseGrid. RebuildCarousel later swaps the carousel and dots for new instances in the
 * same grid cells. A dimmed overlay covers all three rows while IsBusy is true.
 */
using System;
using System.Collections.Generic;
using MobileDiagnosticApp.Controls;
using MobileDiagnosticApp.Controls.Carousel;
using MobileDiagnosticApp.Core.AppCenter;
using MobileDiagnosticApp.Core.Extensions;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.ViewModels;
using Xamarin.Forms;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace MobileDiagnosticApp.Views
{
    public class LiveDataCarouselPage : BasePage
    {
        private Grid _baseGrid;
        private CarouselLayout _carousel;
        private Grid _editFooter;
        private Grid _addFooter;
        private StackLayout _dots;
        private LiveDataViewModel _vm;

        public LiveDataCarouselPage(int engineId) : base(true)
        {
            _vm = new LiveDataViewModel(this, engineId);
            BindingContext = _vm;
            // Keeps the page content inside the iOS safe area on iOS.
            Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            BuildUi();
        }

        /// <summary>
        /// Builds no UI and sets no view model, so every field stays null and RebuildCarousel would
        /// fail on _baseGrid.
        /// </summary>
        public LiveDataCarouselPage()
        {
        }

        /// <summary>
        /// Requires BuildUi to have run. The footers and the busy overlay stay in place, and only
        /// the carousel and dots are recreated with fresh bindings to Pages and CurrentPage.
        /// </summary>
        public void RebuildCarousel()
        {
            // The old views are taken out of the grid before the fields are overwritten; otherwise
            // they would stay as orphaned children under the new ones.
            _baseGrid.Children.Remove(_carousel);
            _baseGrid.Children.Remove(_dots);
            _carousel = null;
            _dots = null;
            GC.Collect();

            BuildCarousel();
            BuildIndicatorDots();

            // Same cells as BuildUi: carousel in row 0, dots in row 1. The loading overlay already
            // sits in rows 0 to 2, so re-added children go into the same grid cells, lowered
            // beneath it.
            _baseGrid.AddChild(_carousel, 0, 0);
            _baseGrid.AddChild(_dots, 1, 0);
            // Lowering the dots first and then the carousel leaves the carousel lowest in the
            // z-order, the dots just above it, and the overlay still on top.
            _baseGrid.LowerChild(_dots);
            _baseGrid.LowerChild(_carousel);
        }

        private void BuildUi()
        {
            BuildUiGrid();
            BuildFooter();
            BuildCarousel();
            BuildIndicatorDots();
            _baseGrid.AddChild(_carousel, 0, 0);
            _baseGrid.AddChild(_dots, 1, 0);
            // Both footers share row 2. Their EditVisible and AddVisible bindings decide which one
            // shows, and if both are true the add footer, added later, draws over the edit footer.
            _baseGrid.AddChild(_editFooter, 2, 0);
            _baseGrid.AddChild(_addFooter, 2, 0);
            
            #region ActivityIndicator

            // InputTransparent is false, so while this overlay is visible it takes taps that would
            // otherwise reach the carousel and footers beneath it.
            StackLayout baseLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal, InputTransparent = false,
                Opacity = 0.5, BackgroundColor = Color.DimGray, HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            baseLayout.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");

            ActivityIndicator activityIndicator = new ActivityIndicator();
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            activityIndicator.SetBinding(Xamarin.Forms.ActivityIndicator.IsRunningProperty, "IsBusy");
            activityIndicator.InputTransparent = false;
            activityIndicator.VerticalOptions = LayoutOptions.Center;
            activityIndicator.HorizontalOptions = LayoutOptions.FillAndExpand;

            baseLayout.Children.Add(activityIndicator);
            // Added last so that it draws above every other child, spanning rows 0 to 2.
            _baseGrid.AddChild(baseLayout, 0, 0, 3);

            #endregion

            Content = _baseGrid;
        }

        private void BuildUiGrid()
        {
            // The star row 0 gives the carousel all height left after the auto rows, which size to
            // the dots and the 50-unit footers.
            _baseGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                }
            };
        }

        private void BuildFooter()
        {
            _editFooter = new TapGestureGrid {HeightRequest = 50, HorizontalOptions = LayoutOptions.FillAndExpand};
            // nameof yields just the member name, for example "AddSensorDataCommand", which the
            // binding looks up on the BindingContext at run time.
            _editFooter.SetBinding(TapGestureGrid.CommandProperty, nameof(_vm.AddSensorDataCommand));
            _editFooter.SetBinding(VisualElement.IsVisibleProperty, nameof(_vm.EditVisible));

            ExtendedLabel editFooterLbl = new ExtendedLabel
            {
                Text = AppResources.Edit.ToUpper(), FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                Margin = new Thickness(5, -3), VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                ResizeTextMaxLines = 1
            };
            _editFooter.Children.Add(editFooterLbl, 0, 0);

            _addFooter = new TapGestureGrid {HeightRequest = 50, HorizontalOptions = LayoutOptions.FillAndExpand};
            _addFooter.SetBinding(TapGestureGrid.CommandProperty, nameof(_vm.AddPageCommand));
            _addFooter.SetBinding(VisualElement.IsVisibleProperty, nameof(_vm.AddVisible));

            ExtendedLabel addFooterLbl = new ExtendedLabel
            {
                Text = AppResources.AddNewPage.ToUpper(), FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                Margin = new Thickness(5, -3), VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                ResizeTextMaxLines = 1
            };
            _addFooter.Children.Add(addFooterLbl, 0, 0);
        }

        private void BuildCarousel()
        {
            _carousel = new CarouselLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(typeof(DynamicTemplateLayout))
            };
            _carousel.SetBinding(CarouselLayout.ItemsSourceProperty, nameof(_vm.Pages));
            // TwoWay, so a swipe writes the shown page back to CurrentPage, and a change to
            // CurrentPage in the view model moves the carousel.
            _carousel.SetBinding(CarouselLayout.SelectedItemProperty, nameof(_vm.CurrentPage), BindingMode.TwoWay);
        }

        private void BuildIndicatorDots()
        {
            // The StackLayout wrapper is the child placed in grid row 1, and it is what
            // RebuildCarousel removes.
            _dots = new StackLayout {Children = {CreatePagerIndicators()}};
        }

        private View CreatePagerIndicators()
        {
            var pagerIndicators = new PagerIndicatorDots
            {
                DotSize = 10D,
                DotColor = (Color) Application.Current.Resources["BlackBrush"]
            };

            // Binds to the same Pages and CurrentPage as the carousel, so the dot count and the
            // highlighted dot follow the carousel's pages.
            pagerIndicators.SetBinding(PagerIndicatorDots.ItemsSourceProperty, nameof(_vm.Pages));
            pagerIndicators.SetBinding(PagerIndicatorDots.SelectedItemProperty, nameof(_vm.CurrentPage));
            return pagerIndicators;
        }

        protected override void OnDisappearing()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs after base.OnAppearing and records an event each time the page appears, not
            // only the first time.
            MetricsManager.TrackEvent(eEventCategory.Engine, "Live Data Page Loaded");
        }
    }
}

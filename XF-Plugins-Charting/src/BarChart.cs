using System;
using System.Linq;
using Xamarin.Forms;
using XF_Plugins_Charting.Models;

namespace XF_Plugins_Charting
{
    /// <summary>
    /// Draws one bar per data point, scaled so the largest value is 200 units tall.
    /// </summary>
    public class BarChart : ContentView
    {
        public static readonly BindableProperty DataProperty =
            BindableProperty.Create(
                nameof(Data),
                typeof(PropertyWatchingObservableCollection<DataPoint>),
                typeof(BarChart),
                null,
                propertyChanged: OnDataChanged,
                defaultValueCreator: bindable => new PropertyWatchingObservableCollection<DataPoint>()
            );

        public PropertyWatchingObservableCollection<DataPoint> Data
        {
            get { return (PropertyWatchingObservableCollection<DataPoint>)GetValue(DataProperty); }
        }

        public static readonly BindableProperty BarColorProperty =
            BindableProperty.Create(
                nameof(BarColor),
                typeof(Color),
                typeof(BarChart),
                Color.Blue
            );

        public Color BarColor
        {
            get { return (Color)GetValue(BarColorProperty); }
        }

        public static readonly BindableProperty ValueLabelColorProperty =
            BindableProperty.Create(
                nameof(ValueLabelColor),
                typeof(Color),
                typeof(BarChart),
                Color.LightBlue
            );

        public Color ValueLabelColor
        {
            get { return (Color)GetValue(ValueLabelColorProperty); }
        }

        public static readonly BindableProperty RangeLabelColorProperty =
            BindableProperty.Create(
                nameof(RangeLabelColor),
                typeof(Color),
                typeof(BarChart),
                Color.LightGreen
            );

        public Color RangeLabelColor
        {
            get { return (Color)GetValue(RangeLabelColorProperty); }
        }


        internal Grid _chartGrid;
        internal double _maxValue;
        System.Collections.Specialized.NotifyCollectionChangedEventHandler _dataChanged;

        /// <summary>
        /// Subscribes to the newly assigned collection, then draws it at once.
        /// </summary>
        static void OnDataChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue != null)
                ((PropertyWatchingObservableCollection<DataPoint>)oldValue).CollectionChanged -= ((BarChart)bindable)._dataChanged;

            ((PropertyWatchingObservableCollection<DataPoint>)newValue).CollectionChanged += ((BarChart)bindable)._dataChanged = (sender, args) =>
            {
                var chart = bindable as BarChart;
                if (chart == null)
                {
                    return;
                }

                // Only a one-item Replace can take the in-place path, and the collection raises
                // exactly that when an item's property changes. Adds, removes, moves and resets
                // rebuild everything.
                if (args.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Replace || args.NewItems.Count > 1)
                {
                    chart.Redraw();
                    return;
                }

                // Check if chart needs to be preemptively updated.
                var newMaxValue = chart.Data.Max(dp => dp.Value);

                // Applies the same floor as Redraw so an all-zero data set compares against the
                // stored maximum.
                if (newMaxValue == 0)
                {
                    newMaxValue = 0.01;
                }

                // Bar heights scale by the stored _maxValue, so a maximum that moves at all rebuilds
                // every bar.
                if (newMaxValue != chart._maxValue)
                {
                    chart.Redraw();
                    return;
                }

                // Get updated data point.
                var newDataPoint = args.NewItems[0] as DataPoint;

                // Get old data point being replaced.
                var oldDataPoint = chart.Data.FirstOrDefault(dp => dp.Range == newDataPoint.Range);

                // Chart does not contain range of new data point; too much work to update, so just re-render everything.
                if (oldDataPoint == null)
                {
                    chart.Redraw();
                    return;
                }

                // Find index in old data set of old data point.
                var index = chart.Data.IndexOf(oldDataPoint);

                // Update value label.
                var stackLayout = chart._chartGrid.Children[index] as StackLayout;
                // Stacks were added to the grid in data order, each holding the value label first
                // and the bar second, so the data index selects both.
                var valueLabel = stackLayout.Children[0];
                var bar = stackLayout.Children[1];

                (valueLabel as Label).Text = newDataPoint.Value.ToString("F1");
                // Example: a value of 5 with a stored maximum of 10 gives a height of 100.
                bar.HeightRequest = (newDataPoint.Value / chart._maxValue) * 200;
            };

            (bindable as BarChart).Redraw();
        }

        public BarChart()
        {
            // The default collection is each chart's own and raises no property change, so it is
            // subscribed here.
            OnDataChanged(this, null, Data);
        }

        /// <summary>
        /// Rebuilds the whole view and resets _maxValue, the scale the in-place path reuses. With
        /// no data it returns early and leaves any existing Content in place.
        /// </summary>
        internal void Redraw()
        {
            // Don't bother drawing if no data yet.
            if (!Data.Any())
            {
                return;
            }

            _maxValue = Data.Max(dp => dp.Value);

            // A zero maximum would make every height a division by zero. With 0.01, zero values
            // still get height 0.
            if (_maxValue == 0)
            {
                _maxValue = 0.01;
            }

            // Declare new grid to represent bar graph.
            _chartGrid = new Grid();

            // Create another grid below chart graph to render tick mark labels under both components.
            var bottomGrid = new Grid();

            // Create column definitions.
            foreach (var _ in Data)
            {
                // Matching star columns in both grids keep each range label under its bar.
                _chartGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            _chartGrid.ColumnSpacing = 1;

            var index = 0;

            // Add each data point as bar.
            foreach (var dataPoint in Data)
            {
                // Stack chart bar and its label vertically.
                var stack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Spacing = 0
                };

                // Bar label.
                var barLabel = new Label { Text = dataPoint.Value.ToString("F1") };
                barLabel.BackgroundColor = ValueLabelColor;
                barLabel.Rotation = -90;
                barLabel.HorizontalTextAlignment = TextAlignment.Center;
                barLabel.VerticalTextAlignment = TextAlignment.Center;

                // Bar.
                var bar = new BoxView();
                bar.HeightRequest = (dataPoint.Value / _maxValue) * 200;
                bar.BackgroundColor = BarColor;
                bar.HorizontalOptions = LayoutOptions.CenterAndExpand;
                bar.WidthRequest = 100;

                // Bind bar value label height (width on UI) to bar width.
                barLabel.SetBinding(VisualElement.HeightRequestProperty, new Binding("Width", source: bar));

                stack.Children.Add(barLabel);
                stack.Children.Add(bar);

                // Add stacked element to first row.
                _chartGrid.Children.Add(stack, index, 0);

                // Range Label.
                var rangeLabel = new Label { Text = dataPoint.Range };
                rangeLabel.Rotation = -45;
                rangeLabel.MaxLines = 1;
                rangeLabel.TextColor = RangeLabelColor;
                rangeLabel.HorizontalTextAlignment = TextAlignment.Center;
                // The -45 rotation pivots on the label's top-right corner.
                rangeLabel.AnchorX = 1;
                rangeLabel.AnchorY = 0;
                rangeLabel.Margin = new Thickness(-50, 0, 5, 0);

                // Add range label.
                bottomGrid.Children.Add(rangeLabel, index, 0);

                index++;
            }

            // Vertical align both the chart grid and bottom grid.
            var chart = new StackLayout();
            chart.Children.Add(_chartGrid);
            chart.Children.Add(bottomGrid);
            chart.Margin = new Thickness(15, 5, 15, 60);
            Content = chart;
        }

    }
}

/*
 * One BoxView dot is built per item whenever ItemsSource is assigned or its collection raises a
 * change. UpdateSelection then fades each dot except the one at SelectedItem's index. A selection
 * change re-applies opacity only, without rebuilding.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Controls.Carousel
{
    /// <summary>
    /// A row of dots, one per item of ItemsSource; the dot of SelectedItem is solid, the others
    /// faded.
    /// </summary>
    public class PagerIndicatorDots : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(PagerIndicatorDots), null,
                propertyChanged: (b, o, n) => ((PagerIndicatorDots)b).OnItemsSourceChanged(o as IEnumerable, n as IEnumerable));

        /// <summary>
        /// One-way by default: the dots only show the selection, and each change just re-applies
        /// opacity.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(PagerIndicatorDots), null,
                propertyChanged: (b, o, n) => ((PagerIndicatorDots)b).UpdateSelection());

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// DotSize and DotColor are plain properties read only in BuildDots. Changing them after
        /// the dots exist has no effect until ItemsSource or its collection changes.
        /// </summary>
        public double DotSize { get; set; }

        public Color DotColor { get; set; }

        public PagerIndicatorDots()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
            Padding = new Thickness(0, 5);
        }

        void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnCollectionChanged;
            if (newItems is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnCollectionChanged;
            BuildDots();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildDots();

        void BuildDots()
        {
            Children.Clear();
            // A null source gives an empty row.
            foreach (var item in ItemsSource ?? Enumerable.Empty<object>())
            {
                // A CornerRadius of half the size turns each square box into a circle; DotSize 10
                // gives radius 5.
                Children.Add(new BoxView
                {
                    WidthRequest = DotSize,
                    HeightRequest = DotSize,
                    CornerRadius = DotSize / 2,
                    Color = DotColor
                });
            }
            // Applied after every rebuild, since new dots start fully opaque.
            UpdateSelection();
        }

        void UpdateSelection()
        {
            // The index is -1 when SelectedItem is missing or ItemsSource is null, and then every
            // dot stays at 0.3.
            var selected = ItemsSource?.Cast<object>().ToList().IndexOf(SelectedItem) ?? -1;
            for (var i = 0; i < Children.Count; i++)
                Children[i].Opacity = i == selected ? 1d : 0.3d;
        }
    }
}

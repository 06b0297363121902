/*
 * Pages are rebuilt whole from ItemsSource into a horizontal StackLayout, both when the source is
 * assigned and on any collection change. Every size allocation pins each page's width to the
 * carousel's width. Selection runs both ways: a scroll maps ScrollX to the nearest page and writes
 * SelectedItem, and a SelectedItem change scrolls to that page. The _scrolling flag keeps the
 * first path from setting off the second.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Controls.Carousel
{
    /// <summary>
    /// Horizontal pager: one page per item of ItemsSource, each built from ItemTemplate and as
    /// wide as the carousel. Swiping sets SelectedItem to the page most in view; setting
    /// SelectedItem scrolls to its page.
    /// </summary>
    public class CarouselLayout : ScrollView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselLayout), null,
                propertyChanged: (b, o, n) => ((CarouselLayout)b).OnItemsSourceChanged(o as IEnumerable, n as IEnumerable));

        /// <summary>
        /// Two-way, so a selection made by swiping flows back to the bound source. Every change,
        /// including one made by OnScrolled, reaches ScrollToSelectedItem with animation.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CarouselLayout), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CarouselLayout)b).ScrollToSelectedItem(true));

        readonly StackLayout _stack;
        /// <summary>
        /// True only while OnScrolled writes SelectedItem, so the property-changed callback that
        /// follows does not start a second scroll against the swipe.
        /// </summary>
        bool _scrolling;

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

        public DataTemplate ItemTemplate { get; set; }

        public CarouselLayout()
        {
            Orientation = ScrollOrientation.Horizontal;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            // Spacing 0 keeps page i at exactly i * Width. Both the scroll target and the page
            // rounding in OnScrolled depend on this.
            _stack = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            Content = _stack;
            Scrolled += OnScrolled;
        }

        /// <summary>
        /// Taking the handler off the old collection stops a replaced source from still rebuilding
        /// this carousel's pages.
        /// </summary>
        void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnCollectionChanged;
            if (newItems is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnCollectionChanged;
            BuildPages();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildPages();

        void BuildPages()
        {
            // Existing page views are thrown away rather than updated, and a null ItemsSource
            // leaves no pages.
            _stack.Children.Clear();
            foreach (var item in ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                // ItemTemplate must be set, and must produce a View, before any item arrives;
                // neither the call nor the cast is checked.
                var page = (View)ItemTemplate.CreateContent();
                page.BindingContext = item;
                // Before the first layout Width is not positive, so the width is left for
                // OnSizeAllocated to apply.
                if (Width > 0)
                    page.WidthRequest = Width;
                _stack.Children.Add(page);
            }
            // Not animated, so a rebuild jumps straight to the selected page.
            ScrollToSelectedItem(false);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            foreach (var page in _stack.Children)
                page.WidthRequest = width;
            // Re-aligns to the selected page after a size change: with Width 400 and SelectedIndex
            // 2, the target becomes ScrollX 800.
            ScrollToSelectedItem(false);
        }

        /// <summary>
        /// Gives -1 when there is no source or SelectedItem is not in it; the source is copied to a
        /// list on each read.
        /// </summary>
        int SelectedIndex => ItemsSource?.Cast<object>().ToList().IndexOf(SelectedItem) ?? -1;

        void ScrollToSelectedItem(bool animated)
        {
            var index = SelectedIndex;
            // Nothing to do before the carousel has a width, while a swipe sets SelectedItem, or
            // when the page is already in view.
            if (index < 0 || Width <= 0 || _scrolling || Math.Abs(ScrollX - index * Width) < 1)
                return;
            // Not awaited, so the method returns before the scroll finishes.
            ScrollToAsync(index * Width, 0, animated);
        }

        void OnScrolled(object sender, ScrolledEventArgs e)
        {
            var items = ItemsSource?.Cast<object>().ToList();
            if (items == null || items.Count == 0 || Width <= 0)
                return;
            // Picks the nearest page by rounding, clamped to the item range. With Width 400 and
            // ScrollX 620, 620 / 400 = 1.55, which rounds to 2. An overscroll past the last page
            // stays on the last index.
            var index = Math.Max(0, Math.Min(items.Count - 1, (int)Math.Round(e.ScrollX / Width)));
            // Returning when the page is already selected avoids a property change on every scroll
            // event.
            if (Equals(items[index], SelectedItem))
                return;
            _scrolling = true;
            SelectedItem = items[index];
            _scrolling = false;
        }
    }
}

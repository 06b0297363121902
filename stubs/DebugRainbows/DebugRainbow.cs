// Stand-in for Xamarin.Forms.DebugRainbows (package not served): IsDebug="true" on an element
// gives it and every view placed under it a random background colour, to show the layout.
using System;

namespace Xamarin.Forms.DebugRainbows
{
    public static class DebugRainbow
    {
        static readonly Random _random = new Random();

        public static readonly BindableProperty IsDebugProperty =
            BindableProperty.CreateAttached("IsDebug", typeof(bool), typeof(DebugRainbow), false, propertyChanged: OnIsDebugChanged);

        public static bool GetIsDebug(BindableObject view) => (bool)view.GetValue(IsDebugProperty);

        public static void SetIsDebug(BindableObject view, bool value) => view.SetValue(IsDebugProperty, value);

        static void OnIsDebugChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Element element) || !(bool)newValue)
                return;
            Colour(element);
            foreach (var descendant in element.Descendants())
                Colour(descendant);
            element.DescendantAdded += (sender, e) => Colour(e.Element);
        }

        static void Colour(Element element)
        {
            if (element is View view)
                view.BackgroundColor = Color.FromRgb(_random.Next(256), _random.Next(256), _random.Next(256));
        }
    }
}

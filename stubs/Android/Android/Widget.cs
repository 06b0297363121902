// Stand-in for Android.Widget of Mono.Android: text, image and list views, measured without drawing.
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public Paint Paint { get; } = new Paint();

        public Typeface Typeface
        {
            get => Paint.Typeface;
            set => Paint.Typeface = value;
        }

        public PaintFlags PaintFlags
        {
            get => Paint.Flags;
            set => Paint.Flags = value;
        }

        /// <summary>Read in pixels; set in scaled pixels (sp), as on Android.</summary>
        public float TextSize
        {
            get => Paint.TextSize;
            set => SetTextSize(ComplexUnitType.Sp, value);
        }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
            Paint.TextSize = TypedValue.ApplyDimension(unit, size, (Context ?? App.Application.Context).Resources.DisplayMetrics);
        }

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public ColorFilter ColorFilter { get; private set; }

        public void SetColorFilter(ColorFilter filter) => ColorFilter = filter;
    }

    public class ListView : ViewGroup
    {
        public const int InvalidPosition = -1;

        public ListView(Context context) : base(context) { }

        public int FirstVisiblePosition { get; set; }

        /// <summary>How far the list has scrolled, in pixels.</summary>
        public int ScrollY { get; private set; }

        /// <summary>The adapter position of the row that holds the view, or -1.</summary>
        public int GetPositionForView(View view)
        {
            var v = view;
            while (v != null && v.Parent != this)
                v = v.Parent as View;
            return v == null ? InvalidPosition : FirstVisiblePosition + IndexOfChild(v);
        }

        public void SmoothScrollBy(int distance, int duration)
        {
            ScrollY = Math.Max(0, ScrollY + distance);
        }
    }
}

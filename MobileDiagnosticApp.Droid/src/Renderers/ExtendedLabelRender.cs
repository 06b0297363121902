/*
 * Android renderer for ExtendedLabel. It applies a custom font file, font size, underline,
 * strikethrough and skew to the native TextView, and can shrink the text to fit. UpdateUi runs
 * when an element is attached and on every property change. When ResizeTextMaxLines is not -1, a
 * layout-change handler binary-searches for the largest text size whose measured width and letter
 * height fit the view. lastWidth and lastHeight are cleared by UpdateUi and set after each fit,
 * which stops the handler refitting on the layout its own resize triggers.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MobileDiagnosticApp.Controls;
using System;
using System.ComponentModel;
using Rect = Android.Graphics.Rect;
using Typeface = Android.Graphics.Typeface;
using Paint = Android.Graphics.Paint;
using PaintFlags = Android.Graphics.PaintFlags;
using Xamarin.Forms.Platform.Android;
using Console = System.Console;
using Exception = System.Exception;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ExtendedLabel), typeof(MobileDiagnosticApp.Droid.Renderers.ExtendedLabelRender))]
namespace MobileDiagnosticApp.Droid.Renderers
{
    public class ExtendedLabelRender : LabelRenderer
    {
        public ExtendedLabelRender()
        {
        }

        /// <summary>
        /// Measuring the whole alphabet, including letters that reach below the baseline such as g,
        /// j, p, q and y, gives a height independent of the label's actual text.
        /// </summary>
        private const string TextMeasure = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        /// <summary>
        /// The binary search stops once its range is half a pixel wide or less.
        /// </summary>
        private const float Threshold = 0.5f;
        private int lastHeight;
        private int lastWidth;


        static float ConvertSpToPixels(float sp, Context context)
        {
            // With unit Px, ApplyDimension returns the value unchanged; the caller already passes
            // TextView.TextSize in pixels.
            return TypedValue.ApplyDimension(ComplexUnitType.Px, sp, context.Resources.DisplayMetrics);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
        {
            base.OnElementChanged(e);

            // Teardown passes no new element: there is nothing to update.
            if (e.NewElement == null)
                return;

            ExtendedLabel extendedLabel = (ExtendedLabel) Element;
            TextView control = Control;

            UpdateUi(extendedLabel, control);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            ExtendedLabel extendedLabel = (ExtendedLabel) Element;
            TextView control = Control;

            // -1 turns auto-fit off. The layout handler is taken off before it is added, so it is
            // attached once however many properties change.
            if (extendedLabel.ResizeTextMaxLines != -1)
            {
                control.SetMaxLines(extendedLabel.ResizeTextMaxLines);

                control.LayoutChange -= OnLayoutChanged;
                control.LayoutChange += OnLayoutChanged;
            }

            UpdateUi(extendedLabel, control);
        }

        void UpdateUi(ExtendedLabel view, TextView control)
        {
            if (!string.IsNullOrEmpty(view.FontName))
            {
                string fontname = view.FontName;
                // Example: "Roboto" has no dot (-1 is not 2) and becomes "Roboto.ttf". In
                // "Roboto.otf" the dot sits at 6, which equals 10-4, so the name is kept. Only a
                // three-letter extension is recognized.
                if (fontname.LastIndexOf(".", StringComparison.Ordinal) != (fontname.Length - 4))
                {
                    fontname = $"{fontname}.ttf";

                }

                control.Typeface = TrySetFont(fontname);
            }
            else
            {
                if (view.Font != Xamarin.Forms.Font.Default)
                {
                    control.Typeface = view.Font.ToTypeface();
                }
            }

            if (view.FontSize > 0)
            {
                // The TextSize setter takes scaled pixels (sp), while the getter returns pixels.
                control.TextSize = (float) view.FontSize;
            }

            // The text or its size may have changed, so the next layout fits it again.
            lastWidth = lastHeight = 0;

            if (view.IsUnderline)
            {
                // The OR adds the underline bit, and the AND with its complement below clears it;
                // other paint flags are untouched.
                control.PaintFlags = control.PaintFlags | PaintFlags.UnderlineText;
            }
            else
            {
                control.PaintFlags = control.PaintFlags & ~PaintFlags.UnderlineText;
            }

            if (view.IsStrikeThrough)
            {
                control.PaintFlags = control.PaintFlags | PaintFlags.StrikeThruText;
            }
            else
            {
                control.PaintFlags = control.PaintFlags & ~PaintFlags.StrikeThruText;
            }

            // Skew is set on the view's Paint directly.
            control.Paint.TextSkewX = view.SkewValue;
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            Control.LayoutChange -= OnLayoutChanged;
        }

        void OnLayoutChanged(object sender, LayoutChangeEventArgs args)
        {
            TextView control = Control;

            int viewWidth = control.Width;
            int viewHeight = control.Height;

            if (viewWidth <= 0 || viewHeight <= 0) return;

            // Refit only when the size changed or UpdateUi cleared it; setting the text size
            // triggers another layout pass, and without this check it would loop.
            if (lastHeight == viewHeight && lastWidth == viewWidth) return;



            // The search starts from the current size, so fitting only shrinks the text. It grows
            // back only when UpdateUi reapplies a positive FontSize.
            float trySize = ConvertSpToPixels(control.TextSize, Context);
            float lo = 1;

            // The search measures on a copy, so trial sizes never reach the displayed text.
            Paint paint = new Paint(control.Paint);
            Rect bounds = new Rect();

            while ((trySize - lo) > Threshold)
            {
                float attemptSize = (trySize + lo) / 2;
                paint.TextSize = attemptSize;
                paint.GetTextBounds(TextMeasure, 0, TextMeasure.Length, bounds);


                // MeasureText gives the width of the whole text on one line. A size that is too
                // wide or too tall lowers the upper bound.
                if ((paint.MeasureText(control.Text) >= viewWidth) || bounds.Height() >= viewHeight)
                {
                    trySize = attemptSize;
                }
                else
                {
                    lo = attemptSize;
                }
            }

            // lo is the largest size tested to fit, or 1 if none did. Example: with 40 the search
            // tries 20.5 (fits), then 30.25 (too wide) and so on, until the two bounds are within
            // 0.5.
            control.SetTextSize(ComplexUnitType.Px, lo);

            lastHeight = viewHeight;
            lastWidth = viewWidth;
        }

        /// <summary>
        /// The font is looked up in the assets' fonts folder, then as a relative file path.
        /// Typeface.Default is used if both fail.
        /// </summary>
        private Typeface TrySetFont(string fontName)
        {
            try
            {
                return Typeface.CreateFromAsset(Context.Assets, "fonts/" + fontName);
            }
            catch (Exception ex)
            {
                Console.WriteLine("not found in assets. Exception: {0}", ex);
                try
                {
                    return Typeface.CreateFromFile("fonts/" + fontName);
                }
                catch (Exception exa)
                {
                    Console.WriteLine("not found by file. Exception: {0}", exa);
                    return Typeface.Default;
                }

            }
        }

        protected override void OnVisibilityChanged(Android.Views.View changedView,
            [GeneratedEnum] ViewStates visibility)
        {
            base.OnVisibilityChanged(changedView, visibility);
            // The native text is reloaded from the element on every visibility change.
            Control.Text = Element.Text;
        }
    }
}

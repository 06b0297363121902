// Stand-in for Xamarin.Forms.Platform.Android: the Forms activity that loads the app and passes the
// activity's lifecycle to it, the renderer and effect bases (headless: a renderer keeps its native
// control in step with its element, nothing is drawn), the colour and font conversions, and
// ExportRenderer, which ships in the platform assembly.
using System;
using System.ComponentModel;
using Android.App;
using Android.OS;
using AContext = global::Android.Content.Context;
using AColor = global::Android.Graphics.Color;
using ATypeface = global::Android.Graphics.Typeface;
using AView = global::Android.Views.View;
using AViewGroup = global::Android.Views.ViewGroup;
using ATextView = global::Android.Widget.TextView;
using AListView = global::Android.Widget.ListView;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }

        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application _application;
        bool _started;

        /// <summary>Makes the app the one this activity shows; its lifecycle follows the activity's.</summary>
        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.SetCurrentApplication(application);
        }

        protected internal override void OnStart()
        {
            base.OnStart();
            if (_application == null)
                return;
            if (_started)
                _application.SendResume();
            else
                _application.SendStart();
            _started = true;
        }

        protected internal override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : AViewGroup where TElement : VisualElement
    {
        protected VisualElementRenderer(AContext context) : base(context) { }

        public TElement Element { get; private set; }

        /// <summary>Attaches the renderer to an element (null detaches it).</summary>
        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : AView
    {
        protected ViewRenderer(AContext context) : base(context) { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public class LabelRenderer : ViewRenderer<Label, ATextView>
    {
        public LabelRenderer(AContext context) : base(context) { }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use LabelRenderer(Context) instead.")]
        public LabelRenderer() : base(Forms.Context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new ATextView(Context));
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FontSizeProperty.PropertyName)
                UpdateText();
        }

        void UpdateText()
        {
            // Only Text and FontSize reach the TextView here. FormattedText, colours, font family
            // and the other Label properties that the Android LabelRenderer applies are not
            // copied.
            Control.Text = Element.Text;
            Control.SetTextSize(global::Android.Util.ComplexUnitType.Sp, (float)Element.FontSize);
        }
    }

    public class ListViewRenderer : ViewRenderer<ListView, AListView>
    {
        public ListViewRenderer(AContext context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(new AListView(Context));
        }
    }

    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) =>
            AColor.Argb((int)(255 * self.A), (int)(255 * self.R), (int)(255 * self.G), (int)(255 * self.B));
    }

    public static class FontExtensions
    {
        public static ATypeface ToTypeface(this Font self)
        {
            var style = global::Android.Graphics.TypefaceStyle.Normal;
            if ((self.FontAttributes & FontAttributes.Bold) != 0)
                style |= global::Android.Graphics.TypefaceStyle.Bold;
            if ((self.FontAttributes & FontAttributes.Italic) != 0)
                style |= global::Android.Graphics.TypefaceStyle.Italic;
            // The family name goes straight to Typeface.Create, while the Android extension also
            // resolves asset and embedded font files.
            return ATypeface.Create(self.FontFamily, style);
        }
    }
}

/*
 * Only bindable properties and their wrappers are declared, and the Label draws nothing extra
 * itself. Each value matters only to the platform renderer that reads it. Every wrapper casts the
 * result of GetValue, so each property's declared type and default must match its cast.
 */
using Xamarin.Forms;

namespace MobileDiagnosticApp.Controls
{
    /// <summary>
    /// Label with the extras the Android ExtendedLabelRender draws: a font file name, auto-fit to a
    /// number of lines (-1 is off), underline, strike-through and a text skew.
    /// </summary>
    public class ExtendedLabel : Label
    {
        public static readonly BindableProperty FontNameProperty =
            BindableProperty.Create(nameof(FontName), typeof(string), typeof(ExtendedLabel), default(string));

        /// <summary>
        /// The type and the -1 default must match the (int) cast in the wrapper below, since
        /// GetValue returns the boxed default when nothing has been set.
        /// </summary>
        public static readonly BindableProperty ResizeTextMaxLinesProperty =
            BindableProperty.Create(nameof(ResizeTextMaxLines), typeof(int), typeof(ExtendedLabel), -1);

        /// <summary>
        /// Underline and strike-through are separate flags, both off by default, and can be set
        /// together.
        /// </summary>
        public static readonly BindableProperty IsUnderlineProperty =
            BindableProperty.Create(nameof(IsUnderline), typeof(bool), typeof(ExtendedLabel), false);

        public static readonly BindableProperty IsStrikeThroughProperty =
            BindableProperty.Create(nameof(IsStrikeThrough), typeof(bool), typeof(ExtendedLabel), false);

        /// <summary>
        /// Declared as float with a 0f default, to match the (float) unboxing in SkewValue. A boxed
        /// double would not unbox as float.
        /// </summary>
        public static readonly BindableProperty SkewValueProperty =
            BindableProperty.Create(nameof(SkewValue), typeof(float), typeof(ExtendedLabel), 0f);

        public string FontName
        {
            get => (string)GetValue(FontNameProperty);
            set => SetValue(FontNameProperty, value);
        }

        public int ResizeTextMaxLines
        {
            get => (int)GetValue(ResizeTextMaxLinesProperty);
            set => SetValue(ResizeTextMaxLinesProperty, value);
        }

        public bool IsUnderline
        {
            get => (bool)GetValue(IsUnderlineProperty);
            set => SetValue(IsUnderlineProperty, value);
        }

        public bool IsStrikeThrough
        {
            get => (bool)GetValue(IsStrikeThroughProperty);
            set => SetValue(IsStrikeThroughProperty, value);
        }

        public float SkewValue
        {
            get => (float)GetValue(SkewValueProperty);
            set => SetValue(SkewValueProperty, value);
        }
    }
}

/*
 * A label whose ValueName, once set to a non-blank string, binds its Text to the member of that
 * name under DataSource on its binding context, so one label type can show any named value.
 */
using Xamarin.Forms;

namespace MobileDiagnosticApp.Views
{
    public class LiveDataBindingExtendedLabel : MobileDiagnosticApp.Controls.ExtendedLabel
    {
        public static readonly BindableProperty ValueNameProperty =
            BindableProperty.Create(
                propertyName: "ValueName",
                returnType: typeof(string),
                declaringType: typeof(LiveDataBindingExtendedLabel),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnValueNameChanged);

        public string ValueName
        {
            get => (string)GetValue(ValueNameProperty);
            set => SetValue(ValueNameProperty, value);
        }

        private static void OnValueNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var valueString = (string) newValue;

            // A null or blank name leaves any earlier Text binding in place; a name such as "Rpm"
            // binds Text to DataSource.Rpm.
            if (!string.IsNullOrWhiteSpace(valueString))
                bindable.SetBinding(
                    targetProperty: Label.TextProperty,
                    path: $"DataSource.{valueString}",
                    BindingMode.Default);
        }
    }
}

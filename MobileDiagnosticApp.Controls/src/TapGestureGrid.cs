/*
 * Makes a whole Grid tappable by attaching one TapGestureRecognizer. Its Command and
 * CommandParameter are bound to the grid's own bindable properties.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Controls
{
    /// <summary>
    /// Grid used as a button: a tap anywhere on it runs Command with CommandParameter.
    /// </summary>
    public class TapGestureGrid : Grid
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureGrid), default(ICommand));

        /// <summary>
        /// Defaults to null, which is what the command receives when no parameter is set.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureGrid), default(object));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public TapGestureGrid()
        {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(Command), source: this));
            // The parameter is bound too, so an item given as CommandParameter reaches the command
            // on each tap, taking whatever value is current at that moment.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(nameof(CommandParameter), source: this));
            GestureRecognizers.Add(tap);
        }
    }
}

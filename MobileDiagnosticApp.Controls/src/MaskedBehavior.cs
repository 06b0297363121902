using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Controls
{
    /// <summary>
    /// Formats an Entry's text to Mask as it is typed: each X takes the next typed character, any
    /// other mask character is put in by the behaviour. Example: mask "XX-XX", typed "abc", gives
    /// "ab-c".
    /// </summary>
    public class MaskedBehavior : Behavior<Entry>
    {
        public string Mask { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(Mask) || string.IsNullOrEmpty(e.NewTextValue))
                return;

            // The mask's own characters are taken out of the typed text and put back where the
            // mask has them; a mask character is written only when typed text follows it.
            var typed = new string(e.NewTextValue.Where(c => !Mask.Replace("X", "").Contains(c)).ToArray());
            var result = new StringBuilder();
            var next = 0;
            foreach (var m in Mask)
            {
                if (next >= typed.Length)
                    break;
                result.Append(m == 'X' ? typed[next++] : m);
            }

            var entry = (Entry)sender;
            if (entry.Text != result.ToString())
                entry.Text = result.ToString();
        }
    }
}

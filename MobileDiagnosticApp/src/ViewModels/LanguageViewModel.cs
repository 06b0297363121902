using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Globalization.Resx;
using Xamarin.Forms;

namespace MobileDiagnosticApp.ViewModels
{
    /// <summary>
    /// The app's languages. Choosing one stores it in the user settings, which announce the change
    /// (UserSettings.Messages.LanguageUpdated), and App then rebuilds the shell in that language.
    /// </summary>
    public class LanguageViewModel : BasePageViewModel
    {
        public List<CultureInfo> Languages { get; } = typeof(Globalization.Languages)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(field => new CultureInfo((string)field.GetValue(null)))
            .ToList();

        public CultureInfo SelectedLanguage
        {
            get => Languages.FirstOrDefault(language => language.Name == DependencyService.Get<IUserSettings>().LanguageSelection);
            set
            {
                if (value != null)
                    DependencyService.Get<IUserSettings>().LanguageSelection = value.Name;
            }
        }

        public LanguageViewModel()
        {
            Title = AppResources.Settings;
        }
    }
}

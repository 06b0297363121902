/*
 * Contract for reading the current culture and setting the app's locale.
 */
using System;

namespace MobileDiagnosticApp.Globalization
{
	using System.Globalization;

	public interface ILocalize
	{
		CultureInfo GetCurrentCultureInfo();
		Tuple<string,string> GetLanguageAndCulture();
		void SetLocale(CultureInfo ci);
	}

}

using System;

namespace MobileDiagnosticApp.Globalization
{
	using MobileDiagnosticApp.Globalization.Resx;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	/// <summary>
	/// Looks Text up as a key of AppResources under AppResources.Culture, for XAML
	/// ({globalization:Translate Key} or Text=Key) and for code, which calls ProvideValue(null).
	/// A key the resources lack gives the key itself, so the gap shows on screen.
	/// </summary>
	[ContentProperty(nameof(Text))]
	public class TranslateExtension : IMarkupExtension<string>
	{
		public string Text { get; set; }

		/// <summary>Added after the translated text, e.g. ':'.</summary>
		public string Append { get; set; }

		/// <summary>Put before the translated text, e.g. '*'.</summary>
		public string Prepend { get; set; }

		/// <summary>Gives the translated text in upper case, as the code's own .ToUpper() calls do.</summary>
		public bool UpperValue { get; set; }

		public string ProvideValue(IServiceProvider serviceProvider)
		{
			if (Text == null)
				return string.Empty;

			var translation = AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;
			if (UpperValue)
				translation = translation.ToUpper();

			return Prepend + translation + Append;
		}

		object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
		{
			return ProvideValue(serviceProvider);
		}
	}
}

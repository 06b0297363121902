/*
 * Holds the supported culture names as compile-time string constants, each a language code
 * followed by a region code, such as fr-FR.
 */
namespace MobileDiagnosticApp.Globalization
{
	public static class Languages
	{
		// Custom languages.

		public const string Czech					= "cs-CZ";
		public const string Danish					= "da-DK";
		public const string Dutch					= "nl-NL";
		public const string English					= "en-US";
		public const string Finnish					= "fi-FI";
		public const string French					= "fr-FR";
		public const string German					= "de-DE";
		public const string Greek					= "el-GR";
		public const string Indonesian				= "id-ID";
		public const string Italian					= "it-IT";
		public const string Japanese				= "ja-JP";
		public const string Korean					= "ko-KR";
		/// <summary>
		/// Norwegian maps to the Bokmål tag nb rather than no.
		/// </summary>
		public const string Norwegian				= "nb-NO";
		public const string Polish					= "pl-PL"; 
		/// <summary>
		/// Portuguese needs two entries because Brazil and Portugal are separate regions with
		/// separate tags.
		/// </summary>
		public const string PortugueseBrazilian		= "pt-BR";
		public const string PortuguesePortugal		= "pt-PT";
		public const string Russian					= "ru-RU";
		/// <summary>
		/// zh-CN names Simplified Chinese as used in mainland China.
		/// </summary>
		public const string ChineseSimplified		= "zh-CN";
		public const string Spanish					= "es-ES";
		public const string Swedish					= "sv-SE";
		public const string Thai					= "th-TH";
		public const string Turkish					= "tr-TR";
		public const string Vietnamese				= "vi-VN";

	}
}

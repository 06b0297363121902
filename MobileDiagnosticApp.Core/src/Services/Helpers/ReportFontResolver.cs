using PdfSharpCore.Fonts;
using PdfSharpCore.Utils;

namespace MobileDiagnosticApp.Core.Services.Helpers
{
    /// <summary>
    /// Resolves the report's "HandsetCond" family, whose font file is not shipped, to the installed
    /// DejaVu Sans Condensed; every other family goes to PdfSharpCore's own installed-font resolver.
    /// </summary>
    public class ReportFontResolver : FontResolver
    {
        public override FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return base.ResolveTypeface(familyName == "HandsetCond" ? "DejaVu Sans Condensed" : familyName, isBold, isItalic);
        }
    }
}

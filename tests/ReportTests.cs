using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.StandIn;
using GenericDataAccess;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Droid.Device;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.Content;
using PdfSharpCore.Pdf.Content.Objects;
using PdfSharpCore.Pdf.IO;
using Plugin.Media.Abstractions;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xamarin.Forms;
using Xunit;

// The report of a stored session on the stand-in phone: Realm files under HOME, the phone's storage,
// the photo folder and the console all go to a temp folder.
[Collection("Droid")]
public class ReportTests : IDisposable
{
    readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
    readonly string _oldRoot = Phone.Root;
    readonly string _home = Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N"));
    readonly TextWriter _oldOut = Console.Out;
    readonly StringWriter _phone = new StringWriter();

    public ReportTests()
    {
        Forms.Init(new Android.App.Activity(), null);
        Directory.CreateDirectory(Path.Combine(_home, "photos"));
        Environment.SetEnvironmentVariable("HOME", _home);
        Environment.SetEnvironmentVariable("MDA_PHOTO_DIR", Path.Combine(_home, "photos"));
        Phone.Root = _home;
        Console.SetOut(TextWriter.Synchronized(_phone));
    }

    public void Dispose()
    {
        Console.SetOut(_oldOut);
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        Environment.SetEnvironmentVariable("MDA_PHOTO_DIR", null);
        Phone.Root = _oldRoot;
        Directory.Delete(_home, true);
    }

    // The words drawn on the pages: each shown string read glyph by glyph through its font's
    // ToUnicode map, one space between strings.
    static string Text(PdfDocument pdf)
    {
        var words = new List<string>();
        foreach (var page in pdf.Pages)
        {
            Dictionary<string, string> map = null;
            void Read(CSequence seq)
            {
                for (int i = 0; i < seq.Count; i++)
                    if (seq[i] is CSequence inner)
                        Read(inner);
                    else if (seq[i] is COperator op && op.OpCode.OpCodeName == OpCodeName.Tf)
                        map = Regex.Matches(page.Resources.Elements.GetDictionary("/Font").Elements.GetDictionary(((CName)op.Operands[0]).Name).Elements.GetDictionary("/ToUnicode").Stream.ToString(), "<(\\w{4})><\\w{4}><(\\w{4})>")
                            .ToDictionary(m => m.Groups[1].Value, m => ((char)Convert.ToInt32(m.Groups[2].Value, 16)).ToString());
                    else if (seq[i] is COperator tj && tj.OpCode.OpCodeName == OpCodeName.Tj)
                    {
                        var s = ((CString)tj.Operands[0]).Value;
                        words.Add(string.Concat(Enumerable.Range(0, s.Length / 2).Select(k => map[(s[2 * k] * 256 + s[2 * k + 1]).ToString("X4")])));
                    }
            }
            Read(ContentReader.ReadContent(page));
        }
        return string.Join(" ", words);
    }

    [Fact]
    public async Task StoredSessionReportHoldsItsEnginesBandsFaultsAndPhotosAndIsOpened()
    {
        var factory = DependencyService.Get<IDataObjectFactory>();
        var profile = factory.CreateBoatProfile("AA:BB:CC", "Sea Breeze", "user", 1);
        profile.Save();
        var session = factory.CreateProfileSession(profile.Id);
        session.Save();
        session.SetSessionName("Morning run");
        session.SetEnginesSeen(true, true, false, false);
        for (int i = 1; i <= 4; i++)
            factory.CreateEngineInfo(session.Id, i, "user", 1).Save();
        var (stbd, port) = (session.GetEngineInfo(1), session.GetEngineInfo(2));
        stbd.SetCalibrationId("CAL1");
        stbd.SetRuntime(123.4);
        port.SetCalibrationId("CAL2");
        port.SetRuntime(50);
        foreach (var (engine, band) in new[] { (stbd, factory.CreateRuntimeBand(0, 0, 999, 90)), (stbd, factory.CreateRuntimeBand(1, 1000, 2999, 45)) })
        {
            band.Save();
            engine.AddRuntimeBand(band);
        }
        factory.CreateStoredFault("{}", session.Id, "P0100", 599, false, "SW1", 1, 2, 3, 4, 1, "Failure", "Low Oil Pressure", "Stop", "Oil", "Long", 5, true, DateTimeOffset.UtcNow, 33.5, 100).Save();

        // The camera and the gallery are the photo folder: one picked, one taken.
        using (var wide = new Image<Rgba32>(800, 600))
            wide.SaveAsJpeg(Path.Combine(_home, "photos", "a.jpg"));
        using (var tall = new Image<Rgba32>(300, 500))
            tall.SaveAsPng(Path.Combine(_home, "photos", "b.png"));
        var media = DependencyService.Get<IMediaService>();
        var photos = new List<MediaFile> { await media.PickPhotoAsync(), await media.TakePhotoAsync(new StoreCameraMediaOptions()) };

        var path = await DependencyService.Get<IReportService>().GenerateReport(session, photos);
        var methods = DependencyService.Get<IMethods>();
        Assert.IsType<Methods_Android>(methods);
        Assert.Equal(methods.GetDocumentsPath(), Path.GetDirectoryName(path));
        methods.OpenPdf(path);
        Assert.Contains($"fileprovider/documents/{Path.GetFileName(path)} type=application/pdf", _phone.ToString());

        var pdf = PdfReader.Open(path, PdfDocumentOpenMode.ReadOnly);
        var text = Text(pdf);
        // HandsetCond is drawn in the installed condensed face, regular and bold.
        Assert.Equal(new[] { "DejaVu Sans Condensed", "DejaVu Sans Condensed,Bold" }, pdf.Pages[0].Resources.Elements.GetDictionary("/Font").Elements.Values
            .Select(r => ((PdfDictionary)((PdfReference)r).Value).Elements.GetName("/BaseFont").Split('+')[1]).OrderBy(n => n));
        // The summary lists the seen engines only; each has its bands (if any) (the last open-ended, hours
        // to a tenth), its total hours and its faults.
        Assert.StartsWith("Morning run ", text);
        Assert.Contains("STBD ENGINE CAL1 Has Faults PORT ENGINE CAL2 No Faults", text);
        Assert.DoesNotContain("INNER", text);
        Assert.Contains("Module STBD ENGINE", text);
        Assert.Contains("0- 999 1.5 hrs 1000+ 0.8 hrs Total Engine Hours 123.4 hrs", text);
        Assert.Contains("Logged at 33.5 engine hours Low Oil Pressure", text);
        // The port engine has no bands yet: its table holds only its total, and it has no chart.
        Assert.Contains("ENGINE HOURS Total Engine Hours 50.0 hrs", text);
        Assert.Contains("FAULTS No Faults", text);

        // The photos, resized to a fifth by the platform (power-of-two steps: 800x600 to 200x150).
        var images = pdf.Pages[pdf.PageCount - 1].Resources.Elements.GetDictionary("/XObject").Elements.Values
            .Select(r => (PdfDictionary)((PdfReference)r).Value)
            .Select(d => (d.Elements.GetInteger("/Width"), d.Elements.GetInteger("/Height")));
        Assert.Equal(new[] { (200, 150), (75, 125) }, images.OrderByDescending(i => i.Item1));
    }
}

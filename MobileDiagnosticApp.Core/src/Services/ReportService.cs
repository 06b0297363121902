/*
 * Builds a PDF diagnostic report for one profile session and saves it to the documents folder,
 * returning the saved path. GenerateReport first makes sure storage permission is granted. It then
 * reads engine info and faults for the four engine locations and writes a summary table on the
 * first page. A second section holds a per-engine summary for each engine the session saw, and an
 * optional third section lays photos out in a grid. The MigraDoc document is rendered through
 * PdfSharpCore and saved. SetPageFormat gives every section the same page setup, and the assembly
 * attribute registers the class with Xamarin.Forms DependencyService.
 */
using GenericDataAccess.Profile;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using MigraDocCore.DocumentObjectModel.Fields;
using MigraDocCore.DocumentObjectModel.Tables;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Services.Helpers;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using GenericDataAccess.Faults;
using MobileDiagnosticApp.Globalization.Resx;
using MigraDocCore.DocumentObjectModel.Shapes;
using PdfSharpCore.Utils;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using SixLabors.ImageSharp.PixelFormats;
using System.IO;
using Plugin.Permissions;
using Style = MigraDocCore.DocumentObjectModel.Style;
using ImageSource = MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.ReportService))]
namespace MobileDiagnosticApp.Core.Services
{
    public class ReportService : IReportService
    {
        public const int MAX_RPM_HISTOGRAM = 8500;

        // PdfSharpCore takes its font resolver once, before any text is measured.
        static ReportService() => PdfSharpCore.Fonts.GlobalFontSettings.FontResolver = new ReportFontResolver();
      
        /// <summary>
        /// Returns an empty string, without building anything, when storage permission is neither
        /// already granted nor granted on request; otherwise returns the full path of the saved
        /// PDF.
        /// </summary>
        public async Task<string> GenerateReport(IProfileSession session, List<MediaFile> optionalPhotos)
        {
            if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage) != PermissionStatus.Granted)
            {                
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                if (results[Permission.Storage] != PermissionStatus.Granted)
                    return "";
            }
            //Make new document
            var document = new Document();
            
            // The true argument asks the renderer for Unicode text encoding.
            var renderer = new PdfDocumentRenderer(true);
            //add first section
            Section firstSection = document.AddSection();
            // Every section keeps its own PageSetup, so each new section below calls SetPageFormat
            // again.
            SetPageFormat(firstSection);

            //get module info and status values
            #region STBDEngine
            IEngineInfo STBDEngine = session.GetEngineInfo((int)EngineLocation.STBD);
            var STBDFaults = session.GetFaultsForEngineLocation((int)EngineLocation.STBD);
            // Status only tells whether the location has any fault at all; the fault lists
            // themselves are reused further down for each engine's history.
            var STBDStatus = STBDFaults.Any() ? AppResources.HasFaults : AppResources.NoFaults;
            #endregion STBDEngine
            #region PORTEngine
            IEngineInfo PORTEngine = session.GetEngineInfo((int)EngineLocation.PORT);
            var PORTFaults = session.GetFaultsForEngineLocation((int)EngineLocation.PORT);
            var PORTStatus = PORTFaults.Any() ? AppResources.HasFaults : AppResources.NoFaults;                
            #endregion PORTEngine
            #region STBDInnerEngine
            IEngineInfo STBDInnerEngine = session.GetEngineInfo((int)EngineLocation.InnerSTBD);
            var STBDInnerFaults = session.GetFaultsForEngineLocation((int)EngineLocation.InnerSTBD);
            var STBDInnerStatus = STBDInnerFaults.Any() ? AppResources.HasFaults : AppResources.NoFaults;                
            #endregion STBDInnerEngine
            #region PORTInnerEngine
            IEngineInfo PORTInnerEngine = session.GetEngineInfo((int)EngineLocation.InnerPORT);
            var PORTInnerFaults = session.GetFaultsForEngineLocation((int)EngineLocation.InnerPORT);
            var PORTInnerStatus = PORTInnerFaults.Any() ? AppResources.HasFaults : AppResources.NoFaults;                
            #endregion PORTInnerEngine

            // Counts the seen engines, driven by the same four flags that pick the rows below, so
            // the table's row count matches moduleTableData.
            var num_modules = (session.Engine1Seen ? 1 : 0)
                + (session.Engine2Seen ? 1 : 0)
                + (session.Engine3Seen ? 1 : 0)
                + (session.Engine4Seen ? 1 : 0);
            // Changing Normal restyles every paragraph that has no style of its own, including the
            // tables and the header and footer text.
            Style normal = document.Styles["Normal"];                
            normal.Font.Name = "HandsetCond";
            normal.Font.Size = Unit.FromPoint(10);
            normal.Font.Color = Colors.Black;
            normal.Font.Bold = false;
            normal.Font.Italic = false;

            document.Styles["Header"].Font.Color = Colors.Gray;
            document.Styles["Footer"].Font.Color = Colors.Gray;

            // Create a new style called BoldCaption which is based on Normal
            var bold = document.Styles.AddStyle("BoldCaption", "Normal");
            bold.Font.Name = "HandsetCond";
            bold.Font.Size = Unit.FromPoint(10);
            bold.Font.Color = Colors.Black;
            bold.Font.Bold = true;
            bold.Font.Italic = false;

            #region HeaderSetup
            

            var header = new HeaderFooter();                
            // Header line: session name at the left margin, then a tab to a right-aligned stop at
            // the right edge where the date field is printed.
            var tsPara = header.AddParagraph(session.SessionName ?? "");
            // Clears inherited tab stops so that the only stop is the one added here.
            tsPara.Format.TabStops.ClearAll();
            PageSetup.GetPageSize(firstSection.PageSetup.PageFormat, out var PageWidth, out var PageHeight);
            var rightEdge = ReportComponents.GetRightEdgeTabStop(firstSection);
            tsPara.Format.AddTabStop(rightEdge, TabAlignment.Right);
            tsPara.AddTab();
            tsPara.AddDateField();
            firstSection.Headers.Primary = header;
            #endregion HeaderSetup
            #region FooterSetup
            var footer = new HeaderFooter();
            // Footer line: notice text, a centered tab with the short mark, then a right-aligned
            // tab with the page label and the live page number.
            var footerPara = footer.AddParagraph("©2019 Northwind Traders. All rights reserved.");
            footerPara.Format.TabStops.ClearAll();
            var centerEdge = ReportComponents.GetCenterTabStop(firstSection);
            footerPara.Format.AddTabStop(centerEdge, TabAlignment.Center);
            footerPara.Format.AddTabStop(rightEdge, TabAlignment.Right);
            footerPara.AddTab();
            footerPara.AddText(@"(N) Northwind");
            footerPara.AddTab();
            footerPara.AddText(AppResources.Page);
            footerPara.AddPageField();
            firstSection.Footers.Primary = footer;
            #endregion FooterSetup

            //add title block
            firstSection.Add(new ReportComponents.TitleBlock(AppResources.REPORTSUMMARY));

            //add blank line
            firstSection.AddParagraph();

            #region ModuleTable
            // Each row is module name, calibration id and fault status; the first array is the
            // header row.
            var moduleTableTitle = new string[] { AppResources.Module, AppResources.CalId, AppResources.Status + ": "};
            // CalibrationId is read for all four locations here, whether or not that engine was
            // seen.
            var moduleTableSTBD = new string[] { AppResources.STBDEngine, STBDEngine.CalibrationId, STBDStatus};
            var moduleTablePORT = new string[] { AppResources.PORTEngine, PORTEngine.CalibrationId, PORTStatus};
            var moduleTableSTBDInner = new string[] { AppResources.STBDInnerEngine, STBDInnerEngine.CalibrationId, STBDInnerStatus};
            var moduleTablePORTInner = new string[] { AppResources.PORTInnerEngine, PORTInnerEngine.CalibrationId, PORTInnerStatus};
            var moduleTableData = new List<string[]> { moduleTableTitle };
            if (session.Engine1Seen)
                moduleTableData.Add(moduleTableSTBD);
            if (session.Engine2Seen)
                moduleTableData.Add(moduleTablePORT);
            if (session.Engine3Seen)
                moduleTableData.Add(moduleTableSTBDInner);
            if (session.Engine4Seen)
                moduleTableData.Add(moduleTablePORTInner);

            // Column widths are fractions of the usable page width and add up to 1.0 (0.19 + 0.48
            // + 0.33).
            var colwidth = new double[] { .19, .48, .33 };                
            // Rows are the seen engines plus one header row, so with two engines seen the table
            // has 3 rows.
            var module_summary_table
                = new ReportComponents.AlternatingRowTable(num_modules + 1, 3, ReportComponents.UsablePageWidth(firstSection), moduleTableData.ToArray(), colwidth);
            firstSection.Add(module_summary_table);
            #endregion ModuleTable

            //Start next page for the modules
            firstSection = document.AddSection();
            // A new section starts on a new page; all four engine summaries go into this one
            // section one after another.
            SetPageFormat(firstSection);

            //Add summary for each module
            if (session.Engine1Seen)
            {
                var allFaults = DependencyService.Get<IFaultService>().GetActiveFaultsByEngineId((int)EngineLocation.STBD);
                // History keeps only faults read from the log, newest engine runtime first.
                var faultHistory = STBDFaults
                    .Where(f => f.RetrievedFromLog).OrderByDescending(f => f.EngineRuntime).ToList();

                //module summary
                ReportComponents.AddModuleSummary(firstSection, AppResources.STBDEngine, STBDEngine.CalibrationId,
                    "11(0B)", STBDStatus, allFaults, faultHistory,
                    STBDEngine.GetRuntimeBands(), STBDEngine.Runtime);

            }
            if(session.Engine2Seen)
            {
                //module summary
                var allFaults = DependencyService.Get<IFaultService>().GetActiveFaultsByEngineId((int)EngineLocation.PORT);
                var faultHistory = PORTFaults
                    .Where(f => f.RetrievedFromLog).OrderByDescending(f => f.EngineRuntime).ToList();
                ReportComponents.AddModuleSummary(firstSection, AppResources.PORTEngine, PORTEngine.CalibrationId,
                    "12(0C)", PORTStatus, allFaults, faultHistory,
                    PORTEngine.GetRuntimeBands(), PORTEngine.Runtime);
            }
            if (session.Engine3Seen)
            {
                //module summary
                var allFaults = DependencyService.Get<IFaultService>().GetActiveFaultsByEngineId((int)EngineLocation.InnerSTBD);
                var faultHistory = STBDInnerFaults
                    .Where(f => f.RetrievedFromLog).OrderByDescending(f => f.EngineRuntime).ToList();
                ReportComponents.AddModuleSummary(firstSection, AppResources.STBDInnerEngine, STBDInnerEngine.CalibrationId,
                    "13(0D)", STBDInnerStatus, allFaults, faultHistory,
                    STBDInnerEngine.GetRuntimeBands(), STBDInnerEngine.Runtime);
            }
            if (session.Engine4Seen)
            {
                //module summary
                var allFaults = DependencyService.Get<IFaultService>().GetActiveFaultsByEngineId((int)EngineLocation.InnerPORT);
                var faultHistory = PORTInnerFaults
                    .Where(f => f.RetrievedFromLog).OrderByDescending(f => f.EngineRuntime).ToList();
                ReportComponents.AddModuleSummary(firstSection, AppResources.PORTInnerEngine, PORTInnerEngine.CalibrationId,
                    "14(0E)", PORTInnerStatus, allFaults, faultHistory,
                    PORTInnerEngine.GetRuntimeBands(), PORTInnerEngine.Runtime);
            }

            // Skipped for both null and empty photo lists, so a report without photos has exactly
            // two sections.
            if(optionalPhotos != null && optionalPhotos.Any())
            {
                // Gives MigraDoc an ImageSharp image loader; it must be set before any image is
                // added from a stream.
                ImageSource.ImageSourceImpl = new ImageSharpImageSource<Rgba32>();

                //next section for any photos
                var photosSection = document.AddSection();
                SetPageFormat(photosSection);

                var usableWidth = ReportComponents.UsablePageWidth(photosSection);
                var usableHeight = ReportComponents.UsablePageHeight(photosSection);

                var mediaService = DependencyService.Get<IMediaService>();

                //2x2 grid of images
                var photosSectionTable = photosSection.AddTable();
                // Two equal columns, each half the usable width.
                photosSectionTable.AddColumn().Width = new Unit(usableWidth.Point / 2);
                photosSectionTable.AddColumn().Width = new Unit(usableWidth.Point / 2);

                Row row = null;

                for(int i = 0; i < optionalPhotos.Count; i++)
                {
                    MediaFile photoFile = optionalPhotos[i];

                    // Even indexes start a new row in the left column and odd ones fill the right,
                    // so 5 photos fill rows 0, 0, 1, 1, 2 and leave the last right cell empty.
                    int photocolindex = i % 2;
                    if (photocolindex == 0)
                        row = photosSectionTable.AddRow();

                    // Half the usable height per row fits two rows, so four photos, on each page.
                    row.Height = new Unit(usableHeight.Point / 2);

                    var photocell = row.Cells[photocolindex];
                    photocell.VerticalAlignment = VerticalAlignment.Center;

                    var photoParagraph = photocell.AddParagraph();
                    photoParagraph.Format.Alignment = ParagraphAlignment.Center;

                    // The stream factory opens the photo, resizes it by 0.2 through the media
                    // service and hands back an in-memory copy; the using block disposes the
                    // original stream once the resized bytes exist.
                    var image = photoParagraph.AddImage(ImageSource.FromStream($"{Path.GetFileName( photoFile.Path )}", () => 
                    {
                        // 0.2 will ensure the total echos are readable once resized
                        using (var stream = photoFile.GetStream())
                        return new MemoryStream( mediaService.ResizeImage(stream, 0.2) );
                    }));
                    // With the aspect ratio locked, setting just one side below scales the other
                    // to match.
                    image.LockAspectRatio = true;

                    // Landscape images are bounded by half the usable width and portrait or square
                    // ones by half the usable height, each reduced by 10 so the image fits inside
                    // its cell.
                    if(image.Source.Width > image.Source.Height)
                        image.Width = new Unit( ((float)usableWidth / 2) - 10);
                    else
                        image.Height = new Unit( ((float)usableHeight / 2) - 10);
                }
            }
            

            // Rendering needs the finished document, so this comes after every section has been
            // added.
            renderer.Document = document;
            renderer.RenderDocument();

            // The session name is split on invalid file-name characters and rejoined with
            // underscores, so "Boat/A" becomes "Boat_A"; a null name gives a file name that starts
            // with an underscore.
            string filename = Path.Combine(
                DependencyService.Get<IMethods>().GetDocumentsPath(),
                $"{string.Join("_", (session.SessionName ?? "").Split(Path.GetInvalidFileNameChars()))}_{GetTimeString()}.pdf");
            renderer.PdfDocument.Save(filename);
            return filename;
        }

        /// <summary>
        /// Portrait layout, with the paper size taken from the user's report page setting and
        /// half-inch side margins.
        /// </summary>
        static void SetPageFormat(Section section)
        {
            section.PageSetup.Orientation = Orientation.Portrait;
            section.PageSetup.PageFormat = DependencyService.Get<IUserSettings>().ReportPageSelection;

            section.PageSetup.LeftMargin = Unit.FromInch(0.5);
            section.PageSetup.RightMargin = Unit.FromInch(0.5);
            // Top more than others for 2 lines when header wraps
            section.PageSetup.TopMargin = Unit.FromInch(1);
            // 3/4 inch for two lines of footer at 1/2 inch left right margins
            section.PageSetup.BottomMargin = Unit.FromInch(0.75);
        }

        /// <summary>
        /// Builds day_month_year_hourminute_second with only the minute padded to two digits, so
        /// 9:07:03 ends in "907_3".
        /// </summary>
        string GetTimeString()
        {
            return $"{DateTime.Now.Day}_{DateTime.Now.Month}_{DateTime.Now.Year}_{DateTime.Now.Hour}{DateTime.Now.Minute.ToString("00")}_{DateTime.Now.Second}";
        }
    }
}

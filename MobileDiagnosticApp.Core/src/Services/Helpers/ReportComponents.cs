/*
 * Appends a module summary to a MigraDoc report section: a title, an identity paragraph, a
 * run-history table and chart, then a fault table or a "no faults" line. The extension method
 * builds string grids and hands them to nested Paragraph, Table and Chart subclasses, which set
 * all their own styling in their constructors. The tables and chart take their width from the
 * usable-width helper, which subtracts the section's margins from its page format size. Elements
 * appear in the document in the order they are added, so the call order in AddModuleSummary is the
 * page layout.
 */
using System.Collections.Generic;
using System.Linq;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Shapes.Charts;
using MigraDocCore.DocumentObjectModel.Tables;
using MobileDiagnosticApp.Core.Models.Faults;

namespace MobileDiagnosticApp.Core.Services.Helpers
{
	public static class ReportComponents
	{
		/// <summary>
		/// Appends to the given section and returns that same section, so calls can be chained. The
		/// list arguments are read, not changed.
		/// </summary>
		public static Section AddModuleSummary(this Section section, string moduleName, string calId, string cityId, string faultStatus,
			List<Fault> activeFaults, List<GenericDataAccess.Faults.IStoredFault> loggedFaults, List<GenericDataAccess.Profile.IRuntimeBand> runtimeBands,
			double engineHours)
		{
			section.Add(new TitleBlock(Globalization.Resx.AppResources.MODULESUMMARY));
			section.Add(new ModuleSummaryBlock(moduleName, calId, cityId, faultStatus));

			section.Add(new SubtitleBlock(Globalization.Resx.AppResources.RunHist.ToUpper()));
			// The grid has one header row, one row per band and a final total row. With 3 bands it
			// has 5 rows: index 0 is the header, 1 to 3 are the bands and 4 is the total.
			var runHistCells = new string[runtimeBands.Count + 2][];
			runHistCells[0] =  new [] { Globalization.Resx.AppResources.RPMRANGE, Globalization.Resx.AppResources.EngineHours.ToUpper() };
			// The last band's label shows only its low RPM with a "+", since its high end is not
			// shown. Matching is by reference (== on an interface type), and the null guard keeps
			// Last() from throwing on an empty list.
			var lastRuntime = runtimeBands.Any() ? runtimeBands.Last() : null;
			for(int i = 0; i < runtimeBands.Count; i++)
			{
				var band = runtimeBands[i];
				// Minutes become hours with one decimal, so 90 minutes shows as "1.5" followed by
				// the hours abbreviation.
				runHistCells[i+1] = band == lastRuntime
					? new[] { band.RpmLow + "+", (band.TimeInMinutes / 60.0).ToString("F1") + " " + Globalization.Resx.AppResources.HoursAbbreviation }
					: new[] { band.RpmLow + "-" + band.RpmHigh, (band.TimeInMinutes / 60.0).ToString("F1") + " " + Globalization.Resx.AppResources.HoursAbbreviation };
			}
			// The total comes from the engineHours argument, not from summing the bands, so it can
			// differ from the sum of the rows above it.
			runHistCells[runHistCells.Length - 1] = new[] { Globalization.Resx.AppResources.TotalEngineHours, engineHours.ToString("F1") + " " + Globalization.Resx.AppResources.HoursAbbreviation };

			// The row count passed here must match the grid length, or the table constructor
			// indexes past the array.
			section.Add(new AlternatingRowTableWithSumRow(runtimeBands.Count + 2, 2, UsablePageWidth(section), runHistCells, new[] { 0.3, 0.7 }));

			// An engine with no bands yet has no chart: the chart renderer takes no empty series.
			if(runtimeBands.Any())
				section.Add(new RunHistoryChart(runtimeBands, UsablePageWidth(section)));

			section.Add(new SubtitleBlock(Globalization.Resx.AppResources.Faults.ToUpper()));

			// Active faults fill the rows first, then logged faults. faultIndex is shared by both
			// loops, and the +1 skips the header at index 0.
			var numFaults = activeFaults.Count + loggedFaults.Count;
			if(numFaults > 0)
			{
				var faultCells = new string[numFaults+1][];
				faultCells[0] = new[] { Globalization.Resx.AppResources.Status.ToUpper(), Globalization.Resx.AppResources.Description.ToUpper() };
				var faultIndex = 0;
				foreach(var fault in activeFaults)
				{
					faultCells[faultIndex+1] = new[] { Globalization.Resx.AppResources.Active, fault.FaultTypeText ?? Globalization.Resx.AppResources.Unknown };
					faultIndex++;
				}

				foreach(var loggedFault in loggedFaults)
				{
					faultCells[faultIndex+1] = new[]
					{
						string.Format(Globalization.Resx.AppResources.FaultLoggedAtTime, loggedFault.EngineRuntime),
						loggedFault.FaultTypeText ?? Globalization.Resx.AppResources.Unknown
					};
					faultIndex++;
				}

				section.Add(new AlternatingRowTable(numFaults+1, 2, UsablePageWidth(section), faultCells, new[] { 0.4,0.6 }));
			}
			else
			{
				// With no faults, a single tabbed line replaces the table.
				var paragraph = section.AddParagraph();
				paragraph.AddTab();
				paragraph.AddText(Globalization.Resx.AppResources.NoFaults);
			}

			// The trailing empty paragraph puts space between this summary and whatever is added
			// after it.
			section.AddParagraph();

			return section;
		}

		public static Unit GetRightEdgeTabStop(Section section)
		{
			return UsablePageWidth(section);
		}

		public static Unit GetCenterTabStop(Section section)
		{
			// Half the usable width. For example, 468 pt of usable width gives a tab stop at 234
			// pt.
			return new Unit((float)UsablePageWidth(section) / 2);
		}

		public static Unit UsablePageWidth(Section section)
		{
			// The width is the page format's width minus the left and right margins. For example,
			// 612 pt with 72 pt margins gives 468 pt.
			PageSetup.GetPageSize(section.PageSetup.PageFormat, out var pageWidth, out var _);
			return new Unit(pageWidth.Point - section.PageSetup.LeftMargin.Point - section.PageSetup.RightMargin.Point);
		}

		public static Unit UsablePageHeight(Section section)
		{
			PageSetup.GetPageSize(section.PageSetup.PageFormat, out var _, out var pageHeight);
			return new Unit(pageHeight.Point - section.PageSetup.TopMargin.Point - section.PageSetup.BottomMargin.Point);
		}

		/// <summary>
		/// A 20 pt bold heading with a 5-wide black bottom rule set 2 below the text.
		/// </summary>
		public class TitleBlock : Paragraph
		{
			public TitleBlock(string text)
			{
				AddText(text);
				Format.Font.Size = 20;
				Format.Font.Bold = true;
				var bottomBorder = Format.Borders.Bottom;
				bottomBorder.Color = Colors.Black;
				bottomBorder.Width = 5;
				Format.Borders.DistanceFromBottom = 2;
			}
		}

		/// <summary>
		/// A 14 pt heading with a thinner gray bottom rule.
		/// </summary>
		public class SubtitleBlock : Paragraph
		{
			public SubtitleBlock(string text)
			{
				AddText(text);
				Format.Font.Size = 14;
				var bottomBorder = Format.Borders.Bottom;
				bottomBorder.Color = Colors.Gray;
				bottomBorder.Width = 3;
				Format.Borders.DistanceFromBottom = 2;
			}
		}

		public class AlternatingRowTable : Table
		{
			/// <summary>
			/// data[0] is the header row. Rows 1 to rows-1 come from data, and the widths are
			/// fractions of pageWidth. The data and width arrays must have at least rows × columns
			/// and columns entries.
			/// </summary>
			public AlternatingRowTable(int rows, int columns, Unit pageWidth, string[][] data, double[] columnWidthsPercent)
			{
				for(int c = 0; c < columns; c++)
				{
					Columns.AddColumn().Width = pageWidth * columnWidthsPercent[c];
				}
				var headerRow = AddRow();
				headerRow.Height = Unit.FromPoint(20);
				headerRow.Format.Font.Size = 14;
				headerRow.Format.Font.Bold = true;
				headerRow.Shading.Color = Colors.Gainsboro;
				for(int c = 0; c < columns; c++)
				{
					headerRow.Cells[c].AddParagraph(data[0][c]);
				}

				for(int r = 1; r < rows; r++)
				{
					var normalRow = AddRow();
					normalRow.Height = Unit.FromPoint(18);
					normalRow.Format.Font.Size = 12;
					normalRow.Format.Font.Bold = false;
					for(int c = 0; c < columns; c++)
					{
						normalRow.Cells[c].AddParagraph(data[r][c]);
					}

					// Even rows (2, 4, …) get WhiteSmoke, so the body alternates starting with an
					// unshaded row 1.
					if(r % 2 == 0)
					{
						normalRow.Shading.Color = Colors.WhiteSmoke;
						continue;
					}
				}

				// Vertical lines are white across the header and Gainsboro across all body rows.
				SetEdge(0, 0, columns, 1, Edge.Vertical, BorderStyle.Single, 1, Colors.White);
				SetEdge(0, 1, columns, rows-1, Edge.Vertical, BorderStyle.Single, 1, Colors.Gainsboro);
			}
		}

		public class AlternatingRowTableWithSumRow : Table
		{
			/// <summary>
			/// Built like AlternatingRowTable, but with an extra rule that sets the last row apart
			/// as a total.
			/// </summary>
			public AlternatingRowTableWithSumRow(int rows, int columns, Unit pageWidth, string[][] data, double[] columnWidthsPercent)
			{
				for(int c = 0; c < columns; c++)
				{
					Columns.AddColumn().Width = pageWidth * columnWidthsPercent[c];
				}
				var headerRow = AddRow();
				headerRow.Height = Unit.FromPoint(20);
				headerRow.Format.Font.Size = 14;
				headerRow.Format.Font.Bold = true;
				headerRow.Shading.Color = Colors.Gainsboro;
				for(int c = 0; c < columns; c++)
				{
					headerRow.Cells[c].AddParagraph(data[0][c]);
				}

				for(int r = 1; r < rows; r++)
				{
					var normalRow = AddRow();
					normalRow.Height = Unit.FromPoint(18);
					normalRow.Format.Font.Size = 12;
					normalRow.Format.Font.Bold = false;
					for(int c = 0; c < columns; c++)
					{
						normalRow.Cells[c].AddParagraph(data[r][c]);
					}

					if(r % 2 == 0)
					{
						normalRow.Shading.Color = Colors.WhiteSmoke;
						continue;
					}
				}

				SetEdge(0, 0, columns, 1, Edge.Vertical, BorderStyle.Single, 1, Colors.White);
				SetEdge(0, 1, columns, rows-1, Edge.Vertical, BorderStyle.Single, 1, Colors.Gainsboro);
				// A 2-wide black bottom edge is drawn on row rows-2, which is a line directly
				// above the final row. With 5 rows it sits under row 3.
				SetEdge(0, rows-2, columns, 1, Edge.Bottom, BorderStyle.Single, 2, Colors.Black);
			}
		}

		public class RunHistoryChart : Chart
		{
			/// <summary>
			/// Builds one Column2D series with one column per band. Its labels match the
			/// run-history table's labels. The width comes from the caller, and the height is fixed
			/// at 11 cm.
			/// </summary>
			public RunHistoryChart(List<GenericDataAccess.Profile.IRuntimeBand> bands, Unit width)
			{
				Left = 0;
				Width = width;
				Height = Unit.FromCentimeter(11);
				var series = SeriesCollection.AddSeries();
				series.ChartType = ChartType.Column2D;
				series.FillFormat.Color = Colors.Gainsboro;
				series.HasDataLabel = true;
				series.DataLabel.Format = "0.0";

				var xSeries = XValues.AddXSeries();

				var lastRuntime = bands.Any() ? bands.Last() : null;
				foreach(var band in bands)
				{
					// The value is rounded to one decimal of hours, in step with the "0.0"
					// data-label format and the table's F1 text.
					series.Add(System.Math.Round(band.TimeInMinutes / 60.0, 1));
					if(band == lastRuntime)
					{
						xSeries.Add(band.RpmLow + "+");
						continue;
					}

					xSeries.Add(band.RpmLow + "-" + band.RpmHigh);
				}

				XAxis.MajorTickMark = TickMarkType.Outside;
				XAxis.Title.Caption = Globalization.Resx.AppResources.RPM;
				YAxis.MajorTickMark = TickMarkType.Outside;
				YAxis.HasMajorGridlines = true;
				YAxis.Title.Caption = Globalization.Resx.AppResources.Hours;
				// The Y-axis title is rotated 90 and centred vertically beside the axis.
				YAxis.Title.Orientation = 90;
				YAxis.Title.VerticalAlignment = VerticalAlignment.Center;

				var plotArea = PlotArea;
				plotArea.LineFormat.Color = Colors.DarkGray;
				plotArea.LineFormat.Width = 1;
			}
		}

		public class ModuleSummaryBlock : Paragraph
		{
			/// <summary>
			/// Four tabbed lines inside one paragraph, separated by "\n". The labels are forced not
			/// bold, and the values use the paragraph's default format.
			/// </summary>
			public ModuleSummaryBlock(string moduleName, string calId, string cityId, string status)
			{
				AddTab();
				AddFormattedText(Globalization.Resx.AppResources.Module, TextFormat.NotBold);
				AddText(moduleName + "\n");
				
				AddTab();
				AddFormattedText(Globalization.Resx.AppResources.CalId, TextFormat.NotBold);
				AddText(calId + "\n");

				AddTab();
				AddFormattedText(Globalization.Resx.AppResources.CityId, TextFormat.NotBold);
				AddText(cityId);
				// After the city id come the bus label and a literal "P" that ends the line.
				AddFormattedText(" " + Globalization.Resx.AppResources.Bus, TextFormat.NotBold);
				AddText("P\n");

				AddTab();
				AddFormattedText(Globalization.Resx.AppResources.Status + ": ", TextFormat.NotBold);
				AddText(status);
			}
		}
	}
}

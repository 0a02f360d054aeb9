/*
 * Runs the export program in-process on a small dashboard JSON and opens each output with a reader
 * library: CSV as text, Excel and PowerPoint through OpenXml, PDF words through PdfPig, and PNG
 * pixels through SkiaSharp. The single widget's second row holds a comma and embedded quotes, so
 * each format's escaping is exercised. Malformed format settings are checked to throw with
 * specific messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using SkiaSharp;
using UglyToad.PdfPig;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;
using S = DocumentFormat.OpenXml.Spreadsheet;

namespace ExportTool.Tests
{
	public class ExportToolTests
	{
		/// <summary>
		/// A JSON fragment rather than a whole object; callers wrap it in braces.
		/// </summary>
		private const string Widgets = "\"Title\":\"Sales 2024\",\"Widgets\":[{\"Title\":\"Revenue\",\"Columns\":[\"Region\",\"Amount\"],\"Rows\":[[\"North\",1200.5],[\"South, \\\"East\\\"\",900]]}]";

		/// <summary>
		/// Writes the JSON to d.json in a fresh temporary folder and calls the non-public static
		/// Main through reflection, with that path as its only argument. DoNotWrapExceptions lets
		/// the program's own exception reach Assert.Throws instead of a TargetInvocationException.
		/// Callers append an extension to the returned path.
		/// </summary>
		private static string Run(string json)
		{
			string input = Path.Combine(Directory.CreateTempSubdirectory().FullName, "d.json");
			File.WriteAllText(input, json);
			Assembly.Load("ExportTool").GetType("ExportTool.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
				.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { new[] { input } }, null);
			return input + ".out/d.json";
		}

		private static string Export(string format)
		{
			return Run("{\"dashboardData\":{\"Format\":\"" + format + "\"," + Widgets + "}}");
		}

		[Fact]
		public void CsvHoldsTitlesHeaderAndQuotedRows()
		{
			// Output is the title, a blank line, the widget title, the header and the rows, with
			// CRLF endings. The field with a comma is quoted and its inner quotes are doubled.
			Assert.Equal("Sales 2024\r\n\r\nRevenue\r\nRegion,Amount\r\nNorth,1200.5\r\n\"South, \"\"East\"\"\",900\r\n", File.ReadAllText(Export("Csv") + ".csv"));
		}

		[Fact]
		public void ExcelHasASheetPerWidgetWithNumbers()
		{
			using (SpreadsheetDocument doc = SpreadsheetDocument.Open(Export("Excel") + ".xlsx", false))
			{
				Assert.Equal("Revenue", doc.WorkbookPart.Workbook.Descendants<S.Sheet>().Single().Name);
				S.Cell[] cells = doc.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<S.Cell>().ToArray();
				Assert.Equal(new[] { "A1:Revenue", "A2:Region", "B2:Amount", "A3:North", "B3:1200.5", "A4:South, \"East\"", "B4:900" }, cells.Select(c => c.CellReference + ":" + c.InnerText));
				// A null DataType means the cell is stored as a number rather than as text.
				Assert.Null(cells.Single(c => c.CellReference == "B3").DataType);
			}
		}

		[Fact]
		public void PowerPointHasATitleSlideAndATableSlide()
		{
			using (PresentationDocument doc = PresentationDocument.Open(Export("PowerPoint") + ".pptx", false))
			{
				PresentationPart part = doc.PresentationPart;
				string[] slides = part.Presentation.SlideIdList.Elements<DocumentFormat.OpenXml.Presentation.SlideId>()
					.Select(s => string.Join("|", ((SlidePart)part.GetPartById(s.RelationshipId)).Slide.Descendants<A.Text>().Select(t => t.Text))).ToArray();
				// Each slide's text runs are joined with "|", in slide-list order.
				Assert.Equal(new[] { "Sales 2024", "Revenue|Region|Amount|North|1200.5|South, \"East\"|900" }, slides);
			}
		}

		[Fact]
		public void PdfTextHoldsTitlesAndValues()
		{
			using (PdfDocument doc = PdfDocument.Open(Export("PDF") + ".pdf"))
			{
				string[] words = doc.GetPages().Single().GetWords().Select(w => w.Text).ToArray();
				Assert.Equal(new[] { "Sales", "2024", "Revenue", "Region", "Amount", "North", "1200.5", "South,", "\"East\"", "900" }, words);
			}
		}

		[Fact]
		public void ImageIsDrawn()
		{
			using (SKBitmap bitmap = SKBitmap.Decode(Export("Image") + ".png"))
			{
				// More than 500 pixels with red below 128 is taken as proof that something dark
				// was drawn.
				Assert.True(bitmap.Pixels.Count(p => p.Red < 128) > 500);
			}
		}

		[Theory]
		[InlineData("{\"Format\":\"Csv\",\"dashboardData\":{" + Widgets + "}}", "Missing or invalid Format specification")]
		[InlineData("{\"Format\":\"excel\"," + Widgets + "}", "Unknown format: $excel")]
		public void BadFormatStops(string json, string message)
		{
			// The format placed at the top level with no format inside dashboardData, and a
			// top-level lowercase "excel", each throw a plain Exception with the expected message.
			Assert.Equal(message, Assert.Throws<Exception>(() => Run(json)).Message);
		}
	}
}

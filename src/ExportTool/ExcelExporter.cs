/*
 * Writes a dashboard as an xlsx workbook with one worksheet per widget, each holding the widget
 * title, the column headers and the data rows. A dashboard with no widgets still gets one sheet,
 * built from an empty widget. Sheet names are taken from widget titles, then cleaned and made
 * unique.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using S = DocumentFormat.OpenXml.Spreadsheet;

namespace Infragistics.ReportPlus.DataLayer
{
	public static class ExcelExporter
	{
		public static void ExportDashboard(RPExportDashboardObject dashboard, string path)
		{
			using (SpreadsheetDocument doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
			{
				doc.PackageProperties.Title = dashboard.Title;
				WorkbookPart workbookPart = doc.AddWorkbookPart();
				S.Sheets sheets = new S.Sheets();
				workbookPart.Workbook = new S.Workbook(sheets);
				List<RPExportWidgetObject> widgets = dashboard.Widgets.Count > 0 ? dashboard.Widgets : new List<RPExportWidgetObject> { new RPExportWidgetObject(new Dictionary<string, object>()) };
				HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				for (int i = 0; i < widgets.Count; i++)
				{
					RPExportWidgetObject widget = widgets[i];
					S.SheetData data = new S.SheetData();
					AddRow(data, new object[] { widget.Title });
					AddRow(data, widget.Columns);
					widget.Rows.ForEach(r => AddRow(data, r));
					WorksheetPart sheetPart = workbookPart.AddNewPart<WorksheetPart>();
					sheetPart.Worksheet = new S.Worksheet(data);
					// Strips the characters Excel forbids in sheet names, trims the result, and
					// cuts it to Excel's 31-character limit.
					string name = new string((widget.Title ?? "").Where(c => ":\\/?*[]".IndexOf(c) < 0).ToArray()).Trim();
					name = name.Substring(0, Math.Min(name.Length, 31));
					int fallback = i + 1;
					// Empty names and case-insensitive duplicates fall back to "Sheet" plus a
					// counter that starts at the sheet's position. For example, two widgets titled
					// "Sales" become "Sales" and "Sheet2".
					while (name.Length == 0 || !names.Add(name))
					{
						name = "Sheet" + fallback++;
					}
					sheets.Append(new S.Sheet { Id = workbookPart.GetIdOfPart(sheetPart), SheetId = (uint)(i + 1), Name = name });
				}
			}
		}

		private static void AddRow(S.SheetData data, IEnumerable<object> values)
		{
			// The row number comes from the rows already appended, so rows must be added only
			// through this method to keep the numbering in step.
			uint rowIndex = (uint)data.ChildElements.Count + 1;
			S.Row row = data.AppendChild(new S.Row { RowIndex = rowIndex });
			int column = 0;
			foreach (object value in values)
			{
				S.Cell cell = new S.Cell { CellReference = ColumnName(column++) + rowIndex };
				// Only long and double are stored as numbers, written with invariant-culture text;
				// every other value, including other numeric types and null, becomes an inline
				// string.
				if (value is long || value is double)
				{
					cell.CellValue = new S.CellValue(RPExportWidgetObject.CellText(value));
				}
				else
				{
					cell.DataType = S.CellValues.InlineString;
					cell.InlineString = new S.InlineString(new S.Text(RPExportWidgetObject.CellText(value)));
				}
				row.Append(cell);
			}
		}

		private static string ColumnName(int index)
		{
			string name = "";
			// Converts to bijective base 26: 0 gives A and 25 gives Z. For 26, index becomes 27:
			// 26 % 26 gives 'A', then (27 - 1) / 26 = 1 gives another 'A', so the result is "AA".
			for (index++; index > 0; index = (index - 1) / 26)
			{
				name = (char)('A' + (index - 1) % 26) + name;
			}
			return name;
		}
	}
}

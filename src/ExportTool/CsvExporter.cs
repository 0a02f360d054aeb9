/*
 * Writes a dashboard as CSV: its title line, then for each widget a blank line, the widget title,
 * and its header and data rows. Lines end with CRLF, and the file is saved as UTF-8 without a
 * byte-order mark.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Infragistics.ReportPlus.DataLayer
{
	public static class CsvExporter
	{
		public static void ExportDashboard(RPExportDashboardObject dashboard, string path)
		{
			List<string[]> lines = new List<string[]> { new[] { dashboard.Title } };
			foreach (RPExportWidgetObject widget in dashboard.Widgets)
			{
				lines.Add(new string[0]);
				lines.Add(new[] { widget.Title });
				lines.AddRange(widget.TextRows());
			}
			File.WriteAllText(path, string.Concat(lines.Select(l => string.Join(",", l.Select(Quote)) + "\r\n")), new UTF8Encoding(false));
		}

		private static string Quote(string text)
		{
			// A field is quoted only when it holds a comma, a quote or a line break, with inner
			// quotes doubled, so a"b becomes "a""b". Null stays null, which string.Join writes as
			// an empty field.
			if (text == null || text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
			{
				return text;
			}
			return "\"" + text.Replace("\"", "\"\"") + "\"";
		}
	}
}

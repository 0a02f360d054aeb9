/*
 * Reads a dashboard and its widgets from a parsed JSON dictionary; missing keys give null titles
 * and empty lists. TextRows turns a widget into a rectangular grid of strings, header first, which
 * the CSV, image, PDF and PowerPoint exporters use. CellText gives the invariant-culture text that
 * every exporter puts in a cell.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Infragistics.ReportPlus.DataLayer
{
	public class RPExportDashboardObject
	{
		public RPExportDashboardObject(Dictionary<string, object> json)
		{
			Title = (string)RPExportWidgetObject.Get(json, "Title");
			Widgets = RPExportWidgetObject.GetList(json, "Widgets").Select(w => new RPExportWidgetObject((Dictionary<string, object>)w)).ToList();
		}

		public string Title { get; }

		public List<RPExportWidgetObject> Widgets { get; }
	}

	public class RPExportWidgetObject
	{
		public RPExportWidgetObject(Dictionary<string, object> json)
		{
			Title = (string)Get(json, "Title");
			Columns = GetList(json, "Columns").Select(c => (string)c).ToList();
			// Each row must be a List<object> and each column a string; any other type throws
			// during the cast.
			Rows = GetList(json, "Rows").Select(r => (List<object>)r).ToList();
		}

		public string Title { get; }

		public List<string> Columns { get; }

		public List<List<object>> Rows { get; }

		internal List<string[]> TextRows()
		{
			// Every row is padded with "" to the longest row or header. With 2 columns and a
			// 3-value row, all rows get 3 cells and the header's last cell is empty.
			int count = Rows.Select(r => r.Count).Append(Columns.Count).Max();
			return Rows.Prepend(Columns.Cast<object>().ToList())
				.Select(r => Enumerable.Range(0, count).Select(i => i < r.Count ? CellText(r[i]) : "").ToArray()).ToList();
		}

		internal static string CellText(object value)
		{
			// Null turns into an empty string, and numbers are formatted without the current
			// culture.
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		internal static object Get(Dictionary<string, object> json, string key)
		{
			object value;
			json.TryGetValue(key, out value);
			return value;
		}

		internal static List<object> GetList(Dictionary<string, object> json, string key)
		{
			return (List<object>)Get(json, key) ?? new List<object>();
		}
	}
}

/*
 * Reads a dashboard JSON file named by the first argument and exports it in the format given by
 * its "Format" key. An optional "dashboardData" wrapper is unwrapped first, and the output file
 * lands in a directory beside the input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Infragistics;
using Infragistics.ReportPlus.DataLayer;
using Infragistics.ReportPlus.DataLayer.Engine.Util;
namespace ExportTool
{
	class Program
	{
		static void Main(string[] args)
		{
			var json = (Dictionary<string, object>)Infragistics.NativeJSONUtility.Parse(File.ReadAllText(args[0]));
			// The unwrap must come before GetFormat, because "Format" is read from the inner
			// dictionary.
			if (json.ContainsKey("dashboardData"))
			{
				json = (Dictionary<string, object>)json["dashboardData"];
			}
			string format = GetFormat(json);
			// For "data/dash.json" with PDF format, this yields "<full
			// path>/data/dash.json.out/dash.json", and the exporter writes "dash.json.pdf".
			string outFilePath = PrepareOutputFile(args[0]);

			RPExportDashboardObject dashboardObj = new RPExportDashboardObject(json);
			// An unrecognised format throws only after the output directory has already been
			// created.
			if (format.Equals(EngineConstants.ExportFormatExcel))
				ExcelExporter.ExportDashboard(dashboardObj, outFilePath + ".xlsx");
			else if (format.Equals(EngineConstants.ExportFormatPowerPoint))
				PowerPointExporter.ExportDashboard(dashboardObj, outFilePath + ".pptx");
			else if (format.Equals(EngineConstants.ExportFormatPDF))
				PdfExporter.ExportDashboard(dashboardObj, outFilePath + ".pdf");
			else if (format.Equals(EngineConstants.ExportFormatImage))
				Infragistics.ReportPlus.DataLayer.ImageExporter.ExportDashboard(dashboardObj, outFilePath + ".png");
			else if (format.Equals(EngineConstants.ExportFormatCsv))
				CsvExporter.ExportDashboard(dashboardObj, outFilePath + ".csv");
			else throw new Exception("Unknown format: $" + format);
		}

		private static string PrepareOutputFile(string inFilePath)
		{
			string name = Path.GetFileName(inFilePath);
			string outPath = Directory.CreateDirectory(inFilePath + ".out").FullName + Path.DirectorySeparatorChar + name;
			return outPath;
		}

		private static string GetFormat(Dictionary<string, object> json)
		{
			object formatObj;
			// A missing key leaves formatObj null, which fails the string test just like a
			// non-string value.
			json.TryGetValue("Format",out formatObj);
			if (!(formatObj is string))
			{
				throw new Exception("Missing or invalid Format specification");
			}
			return (string)formatObj;
		}
	}
}

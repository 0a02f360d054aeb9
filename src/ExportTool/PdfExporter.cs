/*
 * Writes a dashboard as a single-page PDF. The page size comes from a measuring pass, then the
 * dashboard is painted on that page before the document is closed.
 */
using System.IO;
using SkiaSharp;

namespace Infragistics.ReportPlus.DataLayer
{
	public static class PdfExporter
	{
		public static void ExportDashboard(RPExportDashboardObject dashboard, string path)
		{
			SKSize size = DashboardPainter.Paint(dashboard, null);
			using (FileStream stream = File.Create(path))
			using (SKDocument document = SKDocument.CreatePdf(stream, new SKDocumentPdfMetadata { Title = dashboard.Title }))
			{
				DashboardPainter.Paint(dashboard, document.BeginPage(size.Width, size.Height));
				document.EndPage();
				document.Close();
			}
		}
	}
}

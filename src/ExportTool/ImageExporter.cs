/*
 * Renders a dashboard to PNG. A measuring pass sizes the surface, rounded up to whole pixels. A
 * second pass then paints on a white background, and the snapshot is encoded and written to the
 * path.
 */
using System;
using System.IO;
using SkiaSharp;

namespace Infragistics.ReportPlus.DataLayer
{
	public static class ImageExporter
	{
		public static void ExportDashboard(RPExportDashboardObject dashboard, string path)
		{
			SKSize size = DashboardPainter.Paint(dashboard, null);
			using (SKSurface surface = SKSurface.Create(new SKImageInfo((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height))))
			{
				surface.Canvas.Clear(SKColors.White);
				DashboardPainter.Paint(dashboard, surface.Canvas);
				using (SKImage image = surface.Snapshot())
				using (SKData data = image.Encode(SKEncodedImageFormat.Png, 100))
				using (FileStream stream = File.Create(path))
				{
					data.SaveTo(stream);
				}
			}
		}
	}
}

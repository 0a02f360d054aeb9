/*
 * Lays out a dashboard as a title followed by one bordered text table per widget, and returns the
 * total size. With a null canvas it only measures, which lets exporters size a surface or page
 * before a second, drawing pass. Both passes run the same layout, so the measured size matches
 * what gets drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Infragistics.ReportPlus.DataLayer
{
	internal static class DashboardPainter
	{
		private const float Margin = 20, Padding = 6;

		internal static SKSize Paint(RPExportDashboardObject dashboard, SKCanvas canvas)
		{
			SKTypeface boldFace = SKTypeface.FromFamilyName("DejaVu Sans", SKFontStyle.Bold);
			using (SKFont title = new SKFont(boldFace, 22))
			using (SKFont widgetTitle = new SKFont(boldFace, 16))
			using (SKFont header = new SKFont(boldFace, 12))
			using (SKFont cell = new SKFont(SKTypeface.Default, 12))
			using (SKPaint text = new SKPaint { Color = SKColors.Black, IsAntialias = true })
			using (SKPaint line = new SKPaint { Color = SKColors.Gray, Style = SKPaintStyle.Stroke })
			using (SKPaint fill = new SKPaint { Color = new SKColor(0xFFE8E8E8) })
			{
				float y = Margin;
				float width = DrawLine(canvas, dashboard.Title, title, text, ref y);
				foreach (RPExportWidgetObject widget in dashboard.Widgets)
				{
					y += Padding * 2;
					width = Math.Max(width, DrawLine(canvas, widget.Title, widgetTitle, text, ref y));
					List<string[]> rows = widget.TextRows();
					// TextRows always puts the header row first and makes every row the same
					// length, so rows[0] gives the column count.
					float[] columns = new float[rows[0].Length];
					for (int c = 0; c < columns.Length; c++)
					{
						// Each column is as wide as its widest text plus padding on both sides;
						// the header row is measured in the bold font.
						columns[c] = rows.Select((r, i) => (i == 0 ? header : cell).MeasureText(r[c])).Max() + Padding * 2;
					}
					// Every row, header included, uses the cell font's line spacing.
					float rowHeight = cell.Spacing + Padding * 2;
					for (int r = 0; r < rows.Count; r++, y += rowHeight)
					{
						float x = Margin;
						for (int c = 0; c < columns.Length; x += columns[c++])
						{
							if (canvas == null)
							{
								// When only measuring, drawing is skipped, but the loop increment
								// still advances x, so the table width is computed.
								continue;
							}
							SKRect rect = new SKRect(x, y, x + columns[c], y + rowHeight);
							if (r == 0)
							{
								canvas.DrawRect(rect, fill);
							}
							canvas.DrawRect(rect, line);
							// Ascent is negative, so subtracting it puts the baseline one ascent
							// below the top padding.
							canvas.DrawText(rows[r][c], x + Padding, y + Padding - cell.Metrics.Ascent, SKTextAlign.Left, r == 0 ? header : cell, text);
						}
						width = Math.Max(width, x - Margin);
					}
				}
				// Margins are added on both sides horizontally; y already holds the top margin, so
				// only the bottom margin is added.
				return new SKSize(width + Margin * 2, y + Margin);
			}
		}

		private static float DrawLine(SKCanvas canvas, string value, SKFont font, SKPaint paint, ref float y)
		{
			canvas?.DrawText(value ?? "", Margin, y - font.Metrics.Ascent, SKTextAlign.Left, font, paint);
			y += font.Spacing;
			return font.MeasureText(value ?? "");
		}
	}
}

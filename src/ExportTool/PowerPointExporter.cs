/*
 * Builds a pptx by writing raw PresentationML into each package part: one slide master with one
 * empty layout and a basic theme, then a title slide, then one slide per widget showing its title
 * and a table. Parts are created and linked before they are filled, so their relationship ids can
 * be embedded in the XML fed to them. The presentation part is written last because it lists the
 * master and every slide id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

namespace Infragistics.ReportPlus.DataLayer
{
	public static class PowerPointExporter
	{
		private const string Namespaces = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"";
		/// <summary>
		/// Opens the slide content and its shape tree with the required group properties but leaves
		/// the tree open; every user appends shapes and then closes both elements.
		/// </summary>
		private const string EmptyTree = "<p:cSld><p:spTree><p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>";
		/// <summary>
		/// Uses the placeholder color phClr, so theme styles take their color from whatever applies
		/// them.
		/// </summary>
		private const string Solid = "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>";
		/// <summary>
		/// Sizes are in EMUs, 914400 per inch: 0.5 inch left edge, 9 inches wide, rows about 0.41
		/// inch tall. On the 10-inch slide this leaves half an inch on each side.
		/// </summary>
		private const long Left = 457200, Width = 8229600, RowHeight = 370840;

		public static void ExportDashboard(RPExportDashboardObject dashboard, string path)
		{
			using (PresentationDocument doc = PresentationDocument.Create(path, PresentationDocumentType.Presentation))
			{
				doc.PackageProperties.Title = dashboard.Title;
				PresentationPart presentationPart = doc.AddPresentationPart();
				SlideMasterPart masterPart = presentationPart.AddNewPart<SlideMasterPart>();
				SlideLayoutPart layoutPart = masterPart.AddNewPart<SlideLayoutPart>();
				// The layout must reference its master as well as the master referencing the
				// layout.
				layoutPart.AddPart(masterPart);
				Feed(layoutPart, "<p:sldLayout " + Namespaces + ">" + EmptyTree + "</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sldLayout>");
				// The theme belongs to the master and is also related from the presentation part.
				Feed(presentationPart.AddPart(masterPart.AddNewPart<ThemePart>()), Theme());
				Feed(masterPart, "<p:sldMaster " + Namespaces + ">" + EmptyTree + "</p:spTree></p:cSld>"
					+ "<p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\" accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>"
					+ "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"" + masterPart.GetIdOfPart(layoutPart) + "\"/></p:sldLayoutIdLst>"
					+ "<p:txStyles><p:titleStyle/><p:bodyStyle/><p:otherStyle/></p:txStyles></p:sldMaster>");

				StringBuilder slideIds = new StringBuilder();
				// The leading null makes slide 0 a title-only slide; Slide gets a null widget
				// there and adds no table.
				List<RPExportWidgetObject> slides = dashboard.Widgets.Prepend(null).ToList();
				for (int i = 0; i < slides.Count; i++)
				{
					SlidePart slidePart = presentationPart.AddNewPart<SlidePart>();
					slidePart.AddPart(layoutPart);
					Feed(slidePart, Slide(i == 0 ? dashboard.Title : slides[i].Title, slides[i]));
					// Slide ids start at 256, the lowest value PresentationML accepts.
					slideIds.Append("<p:sldId id=\"" + (256 + i) + "\" r:id=\"" + presentationPart.GetIdOfPart(slidePart) + "\"/>");
				}
				Feed(presentationPart, "<p:presentation " + Namespaces + "><p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"" + presentationPart.GetIdOfPart(masterPart) + "\"/></p:sldMasterIdLst>"
					+ "<p:sldIdLst>" + slideIds + "</p:sldIdLst><p:sldSz cx=\"9144000\" cy=\"6858000\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/><p:defaultTextStyle/></p:presentation>");
			}
		}

		private static string Slide(string title, RPExportWidgetObject widget)
		{
			StringBuilder xml = new StringBuilder("<p:sld " + Namespaces + ">" + EmptyTree);
			xml.Append("<p:sp><p:nvSpPr><p:cNvPr id=\"2\" name=\"Title\"/><p:cNvSpPr txBox=\"1\"/><p:nvPr/></p:nvSpPr><p:spPr>" + Transform("a", Left, 274638, Width, 1143000)
				+ "<a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr><p:txBody><a:bodyPr/><a:lstStyle/>" + Paragraph(title, 3200, true) + "</p:txBody></p:sp>");
			List<string[]> rows = widget?.TextRows();
			// rows is null only on the title slide. A widget with no columns and no row cells
			// gives empty rows and therefore no table.
			if (rows != null && rows[0].Length > 0)
			{
				// Columns split the width evenly with integer division; with 3 columns each is
				// 2743200 EMUs.
				long columnWidth = Width / rows[0].Length;
				xml.Append("<p:graphicFrame><p:nvGraphicFramePr><p:cNvPr id=\"3\" name=\"Table\"/><p:cNvGraphicFramePr><a:graphicFrameLocks noGrp=\"1\"/></p:cNvGraphicFramePr><p:nvPr/></p:nvGraphicFramePr>"
					+ Transform("p", Left, 1600200, Width, RowHeight * rows.Count)
					+ "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/table\"><a:tbl><a:tblPr firstRow=\"1\"/><a:tblGrid>"
					+ string.Concat(rows[0].Select(c => "<a:gridCol w=\"" + columnWidth + "\"/>")) + "</a:tblGrid>");
				// Builds the same 1-point gray border for the left, right, top and bottom edges
				// (lnL, lnR, lnT, lnB) of every cell.
				string borders = string.Concat("LRTB".Select(s => "<a:ln" + s + " w=\"12700\"><a:solidFill><a:srgbClr val=\"808080\"/></a:solidFill></a:ln" + s + ">"));
				for (int r = 0; r < rows.Count; r++)
				{
					// Every row is given the same fixed height, and text in the first (header) row
					// is bold.
					xml.Append("<a:tr h=\"" + RowHeight + "\">" + string.Concat(rows[r].Select(c => "<a:tc><a:txBody><a:bodyPr/><a:lstStyle/>" + Paragraph(c, 1200, r == 0) + "</a:txBody><a:tcPr>" + borders + "</a:tcPr></a:tc>")) + "</a:tr>");
				}
				xml.Append("</a:tbl></a:graphicData></a:graphic></p:graphicFrame>");
			}
			return xml.Append("</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sld>").ToString();
		}

		private static string Transform(string prefix, long x, long y, long cx, long cy)
		{
			return "<" + prefix + ":xfrm><a:off x=\"" + x + "\" y=\"" + y + "\"/><a:ext cx=\"" + cx + "\" cy=\"" + cy + "\"/></" + prefix + ":xfrm>";
		}

		private static string Paragraph(string text, int size, bool bold)
		{
			// The text is escaped so characters such as < and & can't break the XML. Size is in
			// hundredths of a point, so 3200 is 32 pt.
			return "<a:p><a:r><a:rPr lang=\"en-US\" sz=\"" + size + "\" b=\"" + (bold ? 1 : 0) + "\"/><a:t>" + SecurityElement.Escape(text ?? "") + "</a:t></a:r></a:p>";
		}

		private static string Theme()
		{
			// Name and hex pairs are split at the colon; their order follows the sequence the
			// color scheme schema requires.
			string[] colors = { "dk1:000000", "lt1:FFFFFF", "dk2:44546A", "lt2:E7E6E6", "accent1:4472C4", "accent2:ED7D31", "accent3:A5A5A5", "accent4:FFC000", "accent5:5B9BD5", "accent6:70AD47", "hlink:0563C1", "folHlink:954F72" };
			string fonts = "<a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/>";
			// The format scheme expects at least three fill, line and effect styles, so each list
			// repeats three entries.
			string fills = Solid + Solid + Solid;
			return "<a:theme xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" name=\"Office\"><a:themeElements><a:clrScheme name=\"Office\">"
				+ string.Concat(colors.Select(c => c.Split(':')).Select(c => "<a:" + c[0] + "><a:srgbClr val=\"" + c[1] + "\"/></a:" + c[0] + ">")) + "</a:clrScheme>"
				+ "<a:fontScheme name=\"Office\"><a:majorFont>" + fonts + "</a:majorFont><a:minorFont>" + fonts + "</a:minorFont></a:fontScheme>"
				+ "<a:fmtScheme name=\"Office\"><a:fillStyleLst>" + fills + "</a:fillStyleLst><a:lnStyleLst>" + string.Concat(Enumerable.Repeat("<a:ln w=\"9525\">" + Solid + "</a:ln>", 3))
				+ "</a:lnStyleLst><a:effectStyleLst>" + string.Concat(Enumerable.Repeat("<a:effectStyle><a:effectLst/></a:effectStyle>", 3))
				+ "</a:effectStyleLst><a:bgFillStyleLst>" + fills + "</a:bgFillStyleLst></a:fmtScheme></a:themeElements></a:theme>";
		}

		private static void Feed(OpenXmlPart part, string xml)
		{
			// FileMode.Create replaces any content already in the part; the bytes are UTF-8
			// without a byte-order mark.
			using (Stream stream = part.GetStream(FileMode.Create))
			{
				stream.Write(Encoding.UTF8.GetBytes(xml));
			}
		}
	}
}

/*
 * Shared string constants: the "Table" property name and the names of five export formats.
 */
namespace Infragistics.ReportPlus.DataLayer.Engine.Util
{
    public static class EngineConstants
    {
        public const string TablePropertyName = "Table";

        public const string ExportFormatExcel = "Excel";
        public const string ExportFormatPowerPoint = "PowerPoint";
        public const string ExportFormatPDF = "PDF";
        public const string ExportFormatImage = "Image";
        public const string ExportFormatCsv = "Csv";
    }
}

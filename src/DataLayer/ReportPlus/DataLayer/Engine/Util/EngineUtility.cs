/*
 * Helpers for quoting SQL identifiers and for deriving a schema column list from dashboard fields.
 */
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.ReportPlus.DataLayer.Engine.Util
{
    public enum SqlIdentifierDelimiterType
    {
        DoubleQuote
    }

    public static class EngineUtility
    {
        public static string DelimitSqlIdentifier(string identifier, SqlIdentifierDelimiterType delimiterType)
        {
            // Always wraps the identifier in double quotes and doubles any embedded quotes, so
            // my"col becomes "my""col".
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }

        public static List<TableSchemaColumn> TableSchemaColumnList(List<Field> fields)
        {
            // Produces one column per field, in field order, using the bare name without the table
            // alias.
            List<TableSchemaColumn> columns = new List<TableSchemaColumn>();
            foreach (Field field in fields)
            {
                columns.Add(new TableSchemaColumn(field.Name, field.FieldType));
            }
            return columns;
        }
    }
}

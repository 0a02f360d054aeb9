/*
 * Defines a dashboard field with an optional table alias, filter and sort order. It also provides
 * a lookup that finds a field by its qualified name.
 */
using System.Collections.Generic;

namespace Infragistics.ReportPlus.DashboardModel
{
    public class Field
    {
        public Field(string name, DashboardDataType fieldType)
        {
            Name = name;
            FieldType = fieldType;
        }

        public string Name { get; private set; }
        public DashboardDataType FieldType { get; private set; }
        public string TableAlias { get; set; }
        public Filter Filter { get; set; }
        public DashboardSortingType Sorting { get; set; }
    }

    public class Filter
    {
        public DashboardFilterEnumType FilterType { get; set; }
    }

    public class StringFilter : Filter
    {
        public DashboardStringRuleType RuleType { get; set; }
        public string Value { get; set; }
    }

    public static class DashboardModelUtils
    {
        public static Field GetField(List<Field> fields, string name)
        {
            foreach (Field field in fields)
            {
                // A field with alias o and name Total matches only "o.Total", while a field
                // without an alias matches its bare name. The first match wins, and null is
                // returned when nothing matches.
                string fullName = field.TableAlias == null ? field.Name : field.TableAlias + "." + field.Name;
                if (fullName == name)
                {
                    return field;
                }
            }
            return null;
        }
    }
}

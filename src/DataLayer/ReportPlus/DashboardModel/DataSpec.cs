/*
 * Describes the data a widget asks for: a source item, its fields, an optional summarization and
 * extra tables joined by field equality. SummarizationSpec collects group-by field names and
 * aggregated values in insertion order. WidgetRequestToQueryTransformer turns them into projection
 * columns in that same order, with the group-by rows first.
 */
using System.Collections.Generic;

namespace Infragistics.ReportPlus.DashboardModel
{
    public class DataSpec
    {
        public BaseDataSourceItem DataSourceItem { get; set; }
        public List<Field> Fields { get; set; }
        public SummarizationSpec SummarizationSpec { get; set; }
        public List<AdditionalTable> AdditionalTables { get; set; }
    }

    public class AdditionalTable
    {
        public string Alias { get; set; }
        public DataSpec DataSpec { get; set; }
        /// <summary>
        /// Each condition pairs a field on the primary table (left) with a field on this table
        /// (right). The transformer qualifies only the right name with Alias.
        /// </summary>
        public List<JoinCondition> JoinConditions { get; set; }
    }

    public class JoinCondition
    {
        public JoinCondition(string leftFieldName, string rightFieldName)
        {
            LeftFieldName = leftFieldName;
            RightFieldName = rightFieldName;
        }

        public string LeftFieldName { get; private set; }
        public string RightFieldName { get; private set; }
    }

    public class SummarizationSpec
    {
        public List<string> RegularRows { get; private set; } = new List<string>();
        public List<SummarizationValue> Values { get; private set; } = new List<SummarizationValue>();

        public void AddRegularRow(string fieldName)
        {
            RegularRows.Add(fieldName);
        }

        /// <summary>
        /// A null fieldName is allowed. It yields an aggregate with no argument, and that
        /// aggregate's output column is named after the function.
        /// </summary>
        public void AddValue(string fieldName, string aggregationFunction)
        {
            Values.Add(new SummarizationValue(fieldName, aggregationFunction));
        }
    }

    public class SummarizationValue
    {
        public SummarizationValue(string fieldName, string aggregationFunction)
        {
            FieldName = fieldName;
            AggregationFunction = aggregationFunction;
        }

        public string FieldName { get; private set; }
        public string AggregationFunction { get; private set; }
    }
}

/*
 * Turns widget field lists into query trees. One Transform builds a plain table query; the other
 * builds a summarization query with group-by rows and aggregates. Both share the same helpers:
 * field references for columns, Where for contains filters combined by AND, From for joins to
 * additional tables, and Sorts for sort keys taken from the projection. The summarization form
 * also appends the result schema to the caller's column list, in projection order.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.ReportPlus.DataLayer;
using Infragistics.ReportPlus.DataLayer.Engine;
using Infragistics.ReportPlus.DataLayer.Engine.Blending;
using Infragistics.Reveal.Core.Query;

namespace Infragistics.Reveal.Core
{
    public class WidgetRequestToQueryTransformer
    {
        private readonly IDataLayerContext context;
        private readonly IDataLayerRequestContext requestContext;
        private readonly bool option;

        public WidgetRequestToQueryTransformer(IDataLayerContext context, IDataLayerRequestContext requestContext, bool option)
        {
            this.context = context;
            this.requestContext = requestContext;
            this.option = option;
        }

        public BaseTableNode Transform(List<Field> selectedFields, List<Field> filters, List<Field> dataSpecFields, List<AdditionalTable> additionalTables, int? maxRows, int? offset)
        {
            // Projection columns follow selectedFields order, and sorts come only from those same
            // fields.
            List<ExpressionNode> projection = selectedFields.ConvertAll(field => (ExpressionNode)FieldReference(field));
            return new TableNode(null, new ProjectionNode(projection), From(additionalTables), Where(filters), Sorts(projection, selectedFields), maxRows, offset);
        }

        public BaseTableNode Transform(SummarizationSpec summarizationSpec, List<Field> selectedFields, List<Field> filters, int? maxRows, List<TableSchemaColumn> tableSchemaColumns, List<AdditionalTable> additionalTables)
        {
            // Selected fields come before filters, so a name present in both resolves to the
            // selected field.
            List<Field> allFields = new List<Field>(selectedFields);
            allFields.AddRange(filters);
            List<ExpressionNode> projection = new List<ExpressionNode>();
            foreach (string row in summarizationSpec.RegularRows)
            {
                Field field = DashboardModelUtils.GetField(allFields, row);
                projection.Add(FieldReference(field));
                // The schema column takes the row string as its name, so an aliased row is named
                // like "o.Total".
                tableSchemaColumns.Add(new TableSchemaColumn(row, field.FieldType));
            }
            foreach (SummarizationValue value in summarizationSpec.Values)
            {
                // A value without a field name becomes an aggregate with no argument, such as
                // AGG_COUNT over rows, and its column is named after the function. Every value
                // column is typed Number.
                projection.Add(value.FieldName == null ? new FunctionNode(value.AggregationFunction)
                    : new FunctionNode(value.AggregationFunction, FieldReference(DashboardModelUtils.GetField(allFields, value.FieldName))));
                tableSchemaColumns.Add(new TableSchemaColumn(value.FieldName ?? value.AggregationFunction, DashboardDataType.Number));
            }
            // Sorting considers filter fields too, but a filter field can be a sort key only when
            // a projected group-by row matches its name and alias.
            return new SummarizationNode(null, new ProjectionNode(projection), From(additionalTables), Where(filters), null, Sorts(projection, allFields), maxRows, null);
        }

        private static FieldReferenceNode FieldReference(Field field)
        {
            return new FieldReferenceNode(field.Name, field.TableAlias);
        }

        private static ExpressionNode And(List<ExpressionNode> conditions)
        {
            if (conditions.Count == 0)
            {
                return null;
            }
            // No conditions give null, meaning no WHERE node. One condition is used bare, and two
            // or more are wrapped in a single AND node.
            return conditions.Count == 1 ? conditions[0] : new AndOperationNode(conditions);
        }

        private static ExpressionNode Where(List<Field> filters)
        {
            List<ExpressionNode> conditions = new List<ExpressionNode>();
            foreach (Field field in filters)
            {
                // Fields without a filter add no condition. In the summarization form they still
                // take part in field lookup and sorting.
                if (field.Filter == null)
                {
                    continue;
                }
                StringFilter filter = field.Filter as StringFilter;
                // Only string Contains rules are accepted; any other filter aborts the transform
                // with an exception.
                if (filter == null || filter.RuleType != DashboardStringRuleType.Contains)
                {
                    throw new Exception("Unsupported filter on " + field.Name);
                }
                conditions.Add(new FunctionNode(Functions.CONTAINS, FieldReference(field), new ConstantNode(filter.Value)));
            }
            return And(conditions);
        }

        private static FromNode From(List<AdditionalTable> additionalTables)
        {
            List<object> joins = new List<object>();
            // A null list yields a FromNode with no joins.
            foreach (AdditionalTable table in additionalTables ?? new List<AdditionalTable>())
            {
                // Each condition compares the left field, unqualified, with the right field
                // qualified by the joined table's alias. Brackets are stripped from both names, so
                // [Id] and [CustomerId] become Id = alias.CustomerId.
                List<ExpressionNode> conditions = table.JoinConditions.ConvertAll(condition => (ExpressionNode)new ComparisonNode(ComparisonOperator.Equals,
                    new FieldReferenceNode(DataBlendingModelUtils.RemoveBrackets(condition.LeftFieldName)),
                    new FieldReferenceNode(DataBlendingModelUtils.RemoveBrackets(condition.RightFieldName), table.Alias)));
                joins.Add(new JoinStatementNode(table.Alias, And(conditions)));
            }
            return new FromNode(joins);
        }

        private static SortSpecificationListNode Sorts(List<ExpressionNode> projection, List<Field> fields)
        {
            List<SortSpecificationNode> sorts = new List<SortSpecificationNode>();
            foreach (Field field in fields)
            {
                // The key is the projection node with the same name and alias, so fields that are
                // not projected get no sort.
                ExpressionNode key = projection.Find(node => node is FieldReferenceNode reference && reference.FieldName == field.Name && reference.TableAlias == field.TableAlias);
                // Each key is added once. When two fields match the same node, the first one whose
                // sorting is not None wins.
                if (field.Sorting != DashboardSortingType.None && key != null && !sorts.Exists(sort => sort.SortKey == key))
                {
                    // Desc passes true and Asc passes false, always with NoCase collation.
                    sorts.Add(new SortSpecificationNode(key, field.Sorting == DashboardSortingType.Desc, CollationType.NoCase));
                }
            }
            return new SortSpecificationListNode(sorts);
        }
    }
}

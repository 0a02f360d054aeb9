/*
 * A leaf naming a column, optionally qualified by a table alias; its type comes from the
 * caller-supplied column resolver, keyed by the qualified name.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.Reveal.Core.Query
{
    public class FieldReferenceNode : ExpressionNode
    {
        public string FieldName { get; private set; }

        public string TableAlias { get; private set; }

        public FieldReferenceNode(string field)
            : this(field, null)
        {
        }

        public FieldReferenceNode(string field, string tableAlias)
        {
            this.FieldName = field;
            this.TableAlias = tableAlias;
        }

        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            throw new Exception("Invalid replacement element");
        }

        protected internal override QueryNode QueryNodeByReplacingDefines(List<DefineNode> oldDefinesList, List<DefineNode> newDefinesList)
        {
            return this;
        }

        internal override DashboardDataType? InferType(Func<ExpressionNode, DashboardDataType> resolveChildExpressionType, Func<string, DashboardDataType> columnTypeResolver)
        {
            // Only columnTypeResolver is used, with the full name, so the resolver must accept
            // alias-qualified names.
            return columnTypeResolver(this.GetFullFieldName());
        }

        public string GetFullFieldName()
        {
            // Only a null alias omits the prefix: field Sales with alias t1 gives t1.Sales, while
            // an empty alias would give .Sales.
            if (TableAlias == null)
                return this.FieldName;

            return TableAlias + "." + this.FieldName;
        }
    }
}

/*
 * An expression that refers to a DefineNode instance and takes its type from that define's
 * expression; direct replacement is not supported and throws.
 */
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;
using System;

namespace Infragistics.Reveal.Core.Query
{
    public class DefineReferenceNode : ExpressionNode
    {
        public DefineNode ReferencedDefine { get; private set; }

        public DefineReferenceNode(DefineNode referencedDefine)
        {
            this.ReferencedDefine = referencedDefine;
        }

        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            throw new System.Exception("Unsupported");
        }

        protected internal override QueryNode QueryNodeByReplacingDefines(List<DefineNode> oldDefinesList, List<DefineNode> newDefinesList)
        {
            // The lists are matched by position: a reference to oldDefinesList[k] becomes one to
            // newDefinesList[k], so newDefinesList must have an entry at k. A found define always
            // yields a new node, even if the entry at k is the same define, which makes every
            // enclosing node rebuild too.
            var oldIndex = oldDefinesList.IndexOf(this.ReferencedDefine);
            if(oldIndex < 0)
            {
                return this;
            }
            else
            {
                return new DefineReferenceNode(newDefinesList[oldIndex]);
            }
        }

        internal override DashboardDataType? InferType(Func<ExpressionNode, DashboardDataType> resolveChildExpressionType, Func<string, DashboardDataType> columnTypeResolver)
        {
            return this.ReferencedDefine.Expression.InferType(resolveChildExpressionType, columnTypeResolver);
        }
    }
}

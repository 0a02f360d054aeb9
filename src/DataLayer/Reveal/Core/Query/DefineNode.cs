/*
 * Binds a name to an expression so that DefineReferenceNode instances can point at it. Only the
 * expression is a child; replacing or remapping it yields a new DefineNode under the same Name.
 */
using System.Collections.Generic;

namespace Infragistics.Reveal.Core.Query
{
    public class DefineNode : QueryNode
    {
        public string Name { get; private set; }

        public ExpressionNode Expression { get; private set; }

        public DefineNode(string name, ExpressionNode expression)
        {
            this.Name = name;
            this.Expression = expression;
        }

        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            if (this.Expression != oldNode)
                throw new System.Exception("Invalid replacement element");

            return new DefineNode(this.Name, (ExpressionNode)newNode);
        }

        protected internal override QueryNode QueryNodeByReplacingDefines(List<DefineNode> oldDefinesList, List<DefineNode> newDefinesList)
        {
            // The define itself is not looked up in the lists here; only references inside its
            // expression are remapped.
            var newExpression = (ExpressionNode)this.Expression.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);

            if (newExpression != this.Expression)
                return new DefineNode(this.Name, newExpression);

            return this;
        }
    }
}

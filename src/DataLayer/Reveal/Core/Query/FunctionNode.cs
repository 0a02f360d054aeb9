/*
 * Represents a named function call over an ordered parameter list. Replacement and define
 * remapping build a new FunctionNode with the same name, and type inference first treats
 * aggregates as numeric, then falls back to a per-function return-type mapping that may itself
 * inspect the node.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.Reveal.Core.Query
{
    public class FunctionNode : ExpressionNode
    {
        public static FunctionNode DateTrunc(DashboardDateAggregationType dateAggregationType, ExpressionNode dateExpr)
        {
            // Builds a DATETRUNC call whose first parameter is a constant holding the serialized
            // aggregation type in lower case and whose second is the date expression.
            return new FunctionNode(Functions.DATETRUNC, new ConstantNode(DashboardEnumSerialization.WriteDateAggregationType(dateAggregationType).ToLowerInvariant()), dateExpr);
        }

        public string FunctionName { get; private set; }

        public List<ExpressionNode> Parameters { get; private set; }

        public bool IsAggregateFunction
        {
            get { return Functions.IsAggregateFunction(this.FunctionName); }
        }

        /// <summary>
        /// The fixed-arity constructors each allocate a new list, while the list overload keeps the
        /// caller's list without copying.
        /// </summary>
        public FunctionNode(string function)
            : this(function, new List<ExpressionNode>())
        {
        }

        public FunctionNode(string function, ExpressionNode parameter)
        {
            this.FunctionName = function;
            this.Parameters = new List<ExpressionNode>();
            this.Parameters.Add(parameter);
        }

        public FunctionNode(string function, ExpressionNode parameter1, ExpressionNode parameter2)
        {
            this.FunctionName = function;
            this.Parameters = new List<ExpressionNode>();
            this.Parameters.Add(parameter1);
            this.Parameters.Add(parameter2);
        }

        public FunctionNode(string function, ExpressionNode parameter1, ExpressionNode parameter2, ExpressionNode parameter3)
        {
            this.FunctionName = function;
            this.Parameters = new List<ExpressionNode>();
            this.Parameters.Add(parameter1);
            this.Parameters.Add(parameter2);
            this.Parameters.Add(parameter3);
        }

        public FunctionNode(string function, List<ExpressionNode> parameters)
        {
            this.FunctionName = function;
            this.Parameters = parameters;
        }

        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            // Only the first parameter that is == oldNode is replaced, keeping its position and
            // FunctionName; no match throws.
            for (var i = 0; i < this.Parameters.Count; ++i)
            {
                if (this.Parameters[i] == oldNode)
                {
                    var newNodes = new List<ExpressionNode>();
                    newNodes.AddRange(this.Parameters);
                    newNodes.RemoveAt(i);
                    newNodes.Insert(i, (ExpressionNode)newNode);
                    return new FunctionNode(this.FunctionName, newNodes);
                }
            }

            throw new Exception("Invalid replacement element");
        }

        protected internal override QueryNode QueryNodeByReplacingDefines(List<DefineNode> oldDefinesList, List<DefineNode> newDefinesList)
        {
            bool changed = false;
            List<ExpressionNode> newParameters = new List<ExpressionNode>();

            for (var i = 0; i < this.Parameters.Count; ++i)
            {
                var parameter = this.Parameters[i];
                var newParameter = (ExpressionNode)parameter.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
                newParameters.Add(newParameter);

                if (newParameter != parameter)
                    changed = true;
            }

            // Returning this when no parameter changed preserves identity for callers that compare
            // the result with the original.
            if (!changed)
                return this;

            return new FunctionNode(this.FunctionName, newParameters);
        }

        internal override DashboardDataType? InferType(Func<ExpressionNode, DashboardDataType> resolveChildExpressionType, Func<string, DashboardDataType> columnTypeResolver)
        {
            // Aggregate functions are reported as Number without consulting the mapping.
            if (IsAggregateFunction)
                return DashboardDataType.Number;

            var returnType = Functions.GetFunctionReturnTypeMapping(this.FunctionName);

            // A mapping implementing IDashboardDataTypeInferable decides from this node, so it can
            // look at the parameters and both resolvers.
            if (returnType is IDashboardDataTypeInferable)
                return ((IDashboardDataTypeInferable)returnType).InferType(this, resolveChildExpressionType, columnTypeResolver);

            // Otherwise the mapping is cast to DashboardDataType?, so a null mapping gives a null
            // type and a value of any other type throws.
            return ((DashboardDataType?)returnType);
        }
    }
}

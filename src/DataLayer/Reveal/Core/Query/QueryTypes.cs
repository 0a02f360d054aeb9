/*
 * Shared query-tree types: a node-visitor delegate, comparison, numeric and collation enums, and
 * an interface for nodes that infer a function's result type.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.Reveal.Core.Query
{
    public delegate bool FoundNode(List<object> parentPath, QueryNode node);

    public enum CollationType
    {
        Default,
        NoCase
    }

    public enum ComparisonOperator
    {
        Equals,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        NotEquals
    }

    public enum NumericOperator
    {
        Addition,
        Subtraction,
        Exponentiation,
        Division,
        Multiplication
    }

    public enum NumericUnaryOperator
    {
        Plus,
        Minus
    }

    public interface IDashboardDataTypeInferable
    {
        /// <summary>
        /// The nullable result lets an implementation return no type. The two callbacks resolve a
        /// child expression's type and a column name's type.
        /// </summary>
        DashboardDataType? InferType(FunctionNode function, Func<ExpressionNode, DashboardDataType> resolveChildExpressionType, Func<string, DashboardDataType> columnTypeResolver);
    }
}

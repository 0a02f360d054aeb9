/*
 * SQL generation options for null sorting and parameter placeholders, plus a contract that turns a
 * function node and its already generated SQL arguments into SQL text.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.Reveal.Core.Query;

namespace Infragistics.Reveal.Core.Sql
{
    public enum NullSortingBehavior
    {
        Default
    }

    public enum SqlParameterPlaceholderType
    {
        Positional,
        Named,
        None
    }

    public interface ISqlExpressionGenerator
    {
        string GenerateExpression(FunctionNode function, List<string> sqlArgs, List<ExpressionNode> args, Func<ExpressionNode, DashboardDataType> resolveType);
    }
}

/*
 * Checks the query-tree utilities without a database. It covers depth-first traversal order and
 * early stopping, aggregate detection, copy-on-replace of one node, type inference against the
 * shared field list, and conversion of .NET date patterns to a strftime-style format. Walk and
 * Replace wrap DFSVisitor.Visit, so each test can state a whole traversal as one string or replace
 * a single node. Node builders and fields come from Q. The define test reuses Q.Generate, so the
 * rebuilt tree is checked through the SQL it produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.Reveal.Core;
using Infragistics.Reveal.Core.Query;
using Infragistics.Reveal.Core.Sql;
using Infragistics.Reveal.Core.Utils;
using Xunit;

namespace DataLayer.Tests
{
    public class QueryTests
    {
        /// <summary>
        /// Records each visited node as its type name without "Node", followed by path.Count (the
        /// number of ancestors), so the root is "Summarization0". The callback returns false at the
        /// first node whose type equals stopAt. The stop tests show that this ends the whole walk,
        /// not just that branch. With stopAt null no node matches, so every node is listed.
        /// </summary>
        private static string Walk(QueryNode root, bool postOrder, Type stopAt = null)
        {
            List<string> seen = new List<string>();
            // The callback returns true to go on visiting; postOrder decides whether a node is
            // reported before or after its children.
            DFSVisitor.Visit(root, (path, node) =>
            {
                seen.Add(node.GetType().Name.Replace("Node", "") + path.Count);
                return node.GetType() != stopAt;
            }, postOrder);
            return string.Join(",", seen);
        }

        /// <summary>
        /// Walks in default order, and at the first node that match accepts it builds a new query
        /// with QueryByReplacing. Once result is non-null the callback returns false, so only that
        /// first match is replaced. Each non-matching node resets result to null, so the method
        /// returns null when nothing matches.
        /// </summary>
        private static BaseTableNode Replace(QueryNode root, Func<QueryNode, bool> match, QueryNode replacement)
        {
            BaseTableNode result = null;
            DFSVisitor.Visit(root, (path, node) =>
            {
                // Hands QueryByReplacing its own copy of the ancestor list, root first, so that
                // list stays separate from the visitor's.
                result = match(node) ? node.QueryByReplacing(replacement, new List<object>(path)) : null;
                return result == null;
            });
            return result;
        }

        [Fact]
        public void DfsWalksPreAndPostOrderWithPathsAndStops()
        {
            ExpressionNode where = new AndOperationNode(Q.L(Q.Cmp(ComparisonOperator.Equals, Q.F("Cat"), Q.C("x")), new NotNode(new IsNullNode(Q.F("Ref")))));
            FromNode from = new FromNode(new List<object> { new JoinStatementNode("U1", Q.Cmp(ComparisonOperator.Equals, Q.F("Ref"), Q.F("Key", "U1"))) });
            SummarizationNode query = new SummarizationNode(null, new ProjectionNode(Q.L(new FunctionNode(Functions.AGG_SUM, Q.F("Qty")))), from, where, null, null, null, null);

            // Children are listed projection, then from, then where; parts left null in the
            // constructor do not appear. The join condition adds two FieldReference4 entries, one
            // for each side of the comparison.
            Assert.Equal("Summarization0,Projection1,Function2,FieldReference3,From1,JoinStatement2,Comparison3,FieldReference4,FieldReference4,AndOperation1,Comparison2,FieldReference3,Constant3,Not2,IsNull3,FieldReference4", Walk(query, false));
            // In post-order every child comes before its parent, so the root Summarization0 is
            // last.
            Assert.Equal("FieldReference3,Function2,Projection1,FieldReference4,FieldReference4,Comparison3,JoinStatement2,From1,FieldReference3,Constant3,Comparison2,FieldReference4,IsNull3,Not2,AndOperation1,Summarization0", Walk(query, true));
            // The first ComparisonNode reached is inside the join, so its operands and the whole
            // where clause are never visited.
            Assert.Equal("Summarization0,Projection1,Function2,FieldReference3,From1,JoinStatement2,Comparison3", Walk(query, false, typeof(ComparisonNode)));
            // In post-order the join comparison's two field references are reported before it, so
            // they still appear ahead of the stop.
            Assert.Equal("FieldReference3,Function2,Projection1,FieldReference4,FieldReference4,Comparison3", Walk(query, true, typeof(ComparisonNode)));
            List<object> path = null;
            // At the ConstantNode the callback keeps a copy of the path and returns false, which
            // ends the walk; every other node resets path to null and continues.
            DFSVisitor.Visit(query, (p, node) => (path = node is ConstantNode ? new List<object>(p) : null) == null);
            // The path holds only the ancestors, not the constant itself: the root, the And node
            // and its first comparison.
            Assert.Equal(new List<object> { query, where, ((AndOperationNode)where).Operands[0] }, path);
        }

        [Fact]
        public void HasAggregateFunctionLooksInsideExpressions()
        {
            // The aggregate is found even though it sits as an operand of an addition.
            Assert.True(new NumericBinaryOperationNode(NumericOperator.Addition, Q.C(1), new FunctionNode(Functions.AGG_COUNT)).HasAggregateFunction());
            Assert.False(new FunctionNode(Functions.CONCATENATE, Q.F("Name"), Q.F("Cat")).HasAggregateFunction());
        }

        [Fact]
        public void QueryByReplacingLeavesTheOriginalAndSharesTheRest()
        {
            // Kept as a variable so the test can check by reference that an untouched branch is
            // shared.
            ComparisonNode kept = Q.Cmp(ComparisonOperator.Equals, Q.F("Cat"), Q.C("x"));
            TableNode query = Q.Table(Q.L(Q.F("Name")), new AndOperationNode(Q.L(kept, Q.Cmp(ComparisonOperator.GreaterThan, Q.F("Qty"), Q.C(1)))));
            ConstantNode two = Q.C(2);

            // 1.Equals matches only a boxed int 1, so the string constant "x" is skipped and only
            // the constant in Qty > 1 is replaced.
            BaseTableNode replaced = Replace(query, n => n is ConstantNode c && 1.Equals(c.Value), two);

            List<ExpressionNode> operands = ((AndOperationNode)replaced.SearchCondition).Operands;
            // The sibling that was not replaced is the same instance in the new tree.
            Assert.Same(kept, operands[0]);
            Assert.Same(two, ((ComparisonNode)operands[1]).RightOperand);
            // The original tree still holds 1, so replacement did not change it in place.
            Assert.Equal(1, ((ConstantNode)((ComparisonNode)((AndOperationNode)query.SearchCondition).Operands[1]).RightOperand).Value);
        }

        [Fact]
        public void QueryByReplacingInsideADefineRebuildsTheLaterDefines()
        {
            DefineNode d1 = new DefineNode("D1", new NumericBinaryOperationNode(NumericOperator.Multiplication, Q.F("Qty"), Q.C(10)));
            DefineNode d2 = new DefineNode("D2", new NumericBinaryOperationNode(NumericOperator.Addition, new DefineReferenceNode(d1), Q.C(1)));
            TableNode query = Q.Table(Q.L(new DefineReferenceNode(d2)), null, null, null, null, new List<DefineNode> { d1, d2 });
            // Placeholder type None writes constants inline, so the replaced value shows in the
            // SQL text.
            SqlDialectBuilder inline = Q.Sqlite().SetParameterPlaceholderType(SqlParameterPlaceholderType.None);

            // Replaces the first constant reached; the expected SQL shows that this is the 10 in
            // D1.
            BaseTableNode replaced = Replace(query, n => n is ConstantNode, Q.C(20));

            // D2 refers to D1, so the rebuilt D2 picks up the new 20. The computed column at index
            // 0 gets the alias _ig_rv_alias_0.
            Assert.Equal("SELECT ((\"Qty\" * 20) + 1) AS _ig_rv_alias_0 FROM \"T\"", Q.Generate(replaced, inline).Expression);
            // The original query still produces 10.
            Assert.Equal("SELECT ((\"Qty\" * 10) + 1) AS _ig_rv_alias_0 FROM \"T\"", Q.Generate(query, inline).Expression);
        }

        [Fact]
        public void TypesAreInferredOverTheFieldList()
        {
            DashboardDataTypeInferenceHelper helper = new DashboardDataTypeInferenceHelper(Q.Fields);
            DateTime day = new DateTime(2024, 1, 2);
            (ExpressionNode, DashboardDataType)[] cases =
            {
                (Q.F("Qty"), DashboardDataType.Number), (Q.F("Label", "U1"), DashboardDataType.String), (Q.C(1.5), DashboardDataType.Number),
                (Q.C(day), DashboardDataType.DateTime), (Q.Cmp(ComparisonOperator.LessThan, Q.F("Qty"), Q.C(1)), DashboardDataType.Boolean),
                (new FunctionNode(Functions.AGG_MIN, Q.F("Name")), DashboardDataType.Number), (new FunctionNode(Functions.CONTAINS, Q.F("Name"), Q.C("a")), DashboardDataType.Boolean),
                (FunctionNode.DateTrunc(DashboardDateAggregationType.Month, Q.C(day)), DashboardDataType.DateTime), (new FunctionNode("NOT_MAPPED"), DashboardDataType.String),
                (new DefineReferenceNode(new DefineNode("D", Q.C(day))), DashboardDataType.DateTime),
                (new ScalarSubQueryNode(Q.Table(Q.L(Q.F("Qty")))), DashboardDataType.Number), (new TableSubQueryNode(Q.Table(Q.L(Q.F("Qty")))), DashboardDataType.Number),
            };

            // Field types come from Q.Fields, and Label is found only with alias U1. Comparisons
            // and CONTAINS give Boolean, and MIN over a string field still gives Number. An
            // unmapped function name gives String. DATETRUNC and a define over a date give
            // DateTime. Both subquery kinds take the type of their single projected column.
            Assert.All(cases, c => Assert.Equal(c.Item2, helper.GetDashboardDataType(c.Item1)));
            // An unknown field throws a plain Exception whose message ends with the field name.
            Assert.Equal("Field not found Nope", Assert.Throws<Exception>(() => helper.GetDashboardDataType(Q.F("Nope"))).Message);
        }

        /// <summary>
        /// Maps .NET custom date-format letters to strftime-style specifiers. Each Get method
        /// receives the run length of the repeated letter: "yyyy" (4) gives %Y, "yy" gives %y,
        /// "MMMM" gives %B, "MMM" gives %b and "MM" gives %m.
        /// </summary>
        private class Strftime : DateFormatTransformer
        {
            /// <summary>
            /// Doubles a literal % so that quoted text cannot be read back as a specifier.
            /// </summary>
            protected override string TransformText(string text) => text.Replace("%", "%%");
            protected override string GetYearSpecifier(int length) => length > 2 ? "%Y" : "%y";
            protected override string GetAmPmSpecifier(int length) => "%p";
            protected override string GetSecondSpecifier(int length) => "%S";
            protected override string GetMonthSpecifier(int length) => length > 3 ? "%B" : length > 2 ? "%b" : "%m";
            protected override string GetMinuteSpecifier(int length) => "%M";
            protected override string Get24HourClockSpecifier(int length) => "%H";
            protected override string Get12HourClockSpecifier(int length) => "%I";
            protected override string GetPeriodSpecifier(int length) => "";
            protected override string GetFractionalSecondsSpecifier(int length) => "%f";
            protected override string GetFractionalSecondsSpecifierWithTrailingZeroes(int length) => "%f";
            protected override string GetDaySpecifier(int length) => length > 3 ? "%A" : length > 2 ? "%a" : "%d";
        }

        /// <summary>
        /// Quoted text such as 'of' or "100%" passes through as literal, with the % doubled.
        /// HasTimePart is true when hour, minute or second letters appear, and false for the
        /// date-only pattern.
        /// </summary>
        [Theory]
        [InlineData("yyyy-MM-dd HH:mm:ss", "%Y-%m-%d %H:%M:%S", true)]
        [InlineData("dddd, dd 'of' MMMM yy", "%A, %d of %B %y", false)]
        [InlineData("h:mm tt \"100%\"", "%I:%M %p 100%%", true)]
        public void DatePatternsAreTransformed(string pattern, string expected, bool hasTime)
        {
            TransformResult result = new Strftime().Transform(pattern);

            Assert.Equal(expected, result.TransformedFormat);
            Assert.Equal(hasTime, result.HasTimePart);
        }

        /// <summary>
        /// A backslash escape, the time-zone letters K and z, and the single-specifier % prefix are
        /// each refused with an Exception naming the problem.
        /// </summary>
        [Theory]
        [InlineData("yyyy\\MM", "Escape character '\\' is not supported. Use a string delimited by single or double quotes instead.")]
        [InlineData("HH K", "Unsupported in format string: K")]
        [InlineData("HH zz", "Unsupported in format string: z")]
        [InlineData("%d", "Unsupported in format string: %")]
        public void UnsupportedPatternCharactersAreRefused(string pattern, string message)
        {
            Assert.Equal(message, Assert.Throws<Exception>(() => new Strftime().Transform(pattern)).Message);
        }
    }
}

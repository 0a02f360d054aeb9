/*
 * Checks the SQL that SqlGeneratorVisitor builds from query trees, mostly by comparing the exact
 * text and then running it on an in-memory SQLite database with fixed rows. Q holds the shared
 * fixtures: fields, node builders, a base dialect, the alias map and the Generate/Run/AssertRuns
 * helpers that the other test class also uses. Each test changes one dialect setting, such as
 * CTEs, placeholder style, date literals, limit/offset order, ordinals or collation, to show its
 * effect on the text. The last tests pass queries through SqlQueryLoaderAdapter into a fake
 * loader, and check which features a dialect reports as unsupported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Infragistics;
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.ReportPlus.DataLayer;
using Infragistics.ReportPlus.DataLayer.Api;
using Infragistics.Reveal.Core;
using Infragistics.Reveal.Core.Query;
using Infragistics.Reveal.Core.Sql;
using Microsoft.Data.Sqlite;
using Xunit;
using Op = Infragistics.Reveal.Core.Query.ComparisonOperator;

namespace DataLayer.Tests
{
    /// <summary>
    /// Adapts a lambda to ISqlExpressionGenerator and gives it only the SQL strings already
    /// generated for the arguments; the argument nodes and the type resolver are ignored.
    /// </summary>
    internal class Gen : ISqlExpressionGenerator
    {
        private readonly Func<List<string>, string> f;

        public Gen(Func<List<string>, string> f)
        {
            this.f = f;
        }

        public string GenerateExpression(FunctionNode function, List<string> sqlArgs, List<ExpressionNode> args, Func<ExpressionNode, DashboardDataType> resolveType)
        {
            return f(sqlArgs);
        }
    }

    internal static class Q
    {
        /// <summary>
        /// Schema for both test tables. Key and Label carry table alias U1, so they are the joined
        /// table's columns; the unaliased names belong to the main table.
        /// </summary>
        public static readonly List<Field> Fields = new List<Field>
        {
            new Field("Name", DashboardDataType.String), new Field("Cat", DashboardDataType.String),
            new Field("Qty", DashboardDataType.Number), new Field("Ref", DashboardDataType.String),
            new Field("Key", DashboardDataType.String) { TableAlias = "U1" }, new Field("Label", DashboardDataType.String) { TableAlias = "U1" }
        };

        public static FieldReferenceNode F(string name, string alias = null) => new FieldReferenceNode(name, alias);
        public static ConstantNode C(object value) => new ConstantNode(value);
        public static List<ExpressionNode> L(params ExpressionNode[] nodes) => nodes.ToList();
        public static ComparisonNode Cmp(Op op, ExpressionNode left, ExpressionNode right) => new ComparisonNode(op, left, right);
        public static SortSpecificationNode Sort(ExpressionNode key, bool desc = false, CollationType collation = CollationType.Default) => new SortSpecificationNode(key, desc, collation);

        /// <summary>
        /// Builds a TableNode over the main table using an empty FromNode. Defines and sorts are
        /// wrapped in their list nodes only when given; otherwise those parts stay null.
        /// </summary>
        public static TableNode Table(List<ExpressionNode> fields, ExpressionNode where = null, SortSpecificationNode[] sorts = null, int? limit = null, int? offset = null, List<DefineNode> defines = null)
        {
            return new TableNode(defines == null ? null : new DefinesListNode(defines), new ProjectionNode(fields), new FromNode(), where, sorts == null ? null : new SortSpecificationListNode(sorts.ToList()), limit, offset);
        }

        public static SqlDialectBuilder Sqlite() => new SqlDialectBuilder().SetCollate(true).SetParameterPlaceholderType(SqlParameterPlaceholderType.Named)
            .SupportsFunction(Functions.CONCATENATE, "CONCAT").SupportsFunction(Functions.CONTAINS, new Gen(a => "(INSTR(" + a[0] + ", " + a[1] + ") > 0)"));

        /// <summary>
        /// Maps the main-table alias to an item for table T and, when join is set, alias U1 to
        /// table U. The expected SQL shows table names taken from each item's "Table" property.
        /// </summary>
        public static CPDictionary Aliases(bool join)
        {
            CPDictionary aliases = new CPDictionary { [FromNode.MAIN_TABLE_ALIAS] = Item("T") };
            if (join)
            {
                aliases["U1"] = Item("U");
            }
            return aliases;
        }

        public static BaseDataSourceItem Item(string table)
        {
            BaseDataSourceItem item = new BaseDataSourceItem();
            item.Properties["Table"] = table;
            return item;
        }

        /// <summary>
        /// Falls back to Sqlite() when no dialect is given and builds the dialect fresh on every
        /// call.
        /// </summary>
        public static SqlQueryNodeResult Generate(QueryNode query, SqlDialectBuilder dialect = null, bool join = false)
        {
            return new SqlGeneratorVisitor(Aliases(join), Fields, (dialect ?? Sqlite()).Build()).GenerateSqlQueryNodeResult(query);
        }

        /// <summary>
        /// Each call opens a new in-memory database, so nothing carries over between runs. T gets
        /// four rows, one with a null Ref and one with a null Qty. U holds the keys k1 and k2, and
        /// "dataset" is a copy of T for the CTE form. The result is rows joined by ";", with
        /// columns joined by "|".
        /// </summary>
        public static string Run(SqlQueryNodeResult result)
        {
            using SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = "CREATE TABLE T(Name TEXT, Cat TEXT, Qty REAL, Ref TEXT); INSERT INTO T VALUES ('a','x',1,'k1'),('B','x',2,NULL),('c','y',4,'k2'),('D','y',NULL,'k1');"
                + "CREATE TABLE U(Key TEXT, Label TEXT); INSERT INTO U VALUES ('k1','one'),('k2','two'); CREATE TABLE dataset AS SELECT * FROM T;";
            command.ExecuteNonQuery();
            command.CommandText = result.Expression;
            // Binds every generated parameter under its own key, such as @p0.
            foreach (KeyValuePair<string, object> parameter in result.Parameters)
            {
                command.Parameters.AddWithValue(parameter.Key, parameter.Value);
            }
            List<string> rows = new List<string>();
            using SqliteDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                // DBNull becomes an empty string, and invariant culture keeps numbers such as 1.5
                // the same in any locale.
                rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture))));
            }
            return string.Join(";", rows);
        }

        public static void AssertRuns(string sql, string rows, SqlQueryNodeResult result)
        {
            // The text is compared first, so a wrong query fails on the SQL difference before it
            // is executed.
            Assert.Equal(sql, result.Expression);
            Assert.Equal(rows, Run(result));
        }
    }

    public class SqlGenerationTests
    {
        [Fact]
        public void TableQueryWithConditionsSortAndPagingRunsOnSqlite()
        {
            ExpressionNode name = Q.F("Name");
            ExpressionNode where = new FunctionNode(Functions.OR, Q.L(
                new AndOperationNode(Q.L(Q.Cmp(Op.GreaterThanOrEqual, Q.F("Qty"), Q.C(1)), new NotNode(Q.Cmp(Op.Equals, Q.F("Cat"), Q.C("y"))), new IsNotNullNode(Q.F("Ref")))),
                new IsNullNode(Q.F("Qty")),
                new ValueInListNode(Q.F("Name"), new List<object> { "B" })));
            TableNode query = Q.Table(Q.L(name, new NumericBinaryOperationNode(NumericOperator.Multiplication, Q.F("Qty"), Q.C(2)), new StringConcatNode(Q.F("Name"), Q.F("Cat")),
                new NumericBinaryOperationNode(NumericOperator.Exponentiation, Q.F("Qty"), Q.C(2))), where, new[] { Q.Sort(name, true, CollationType.NoCase) }, 2, 1);

            // Equal constants share a placeholder, so the 2 is @p0 in both the product and POW.
            // The where clause keeps a (first branch), D (null Qty) and B (IN list). Sorting by
            // Name NOCASE DESC gives D, B, a, and OFFSET 1 LIMIT 2 leaves B and a. Computed
            // columns are aliased by their index.
            Q.AssertRuns("SELECT \"Name\", (\"Qty\" * @p0) AS _ig_rv_alias_1, CONCAT(\"Name\", \"Cat\") AS _ig_rv_alias_2, POW(\"Qty\", @p0) AS _ig_rv_alias_3 FROM \"T\""
                + " WHERE (((\"Qty\" >= @p1) AND NOT((\"Cat\" = @p2)) AND ((\"Ref\") IS NOT NULL)) OR (\"Qty\") IS NULL OR \"Name\" IN (@p3)) ORDER BY \"Name\" COLLATE NOCASE DESC LIMIT 2 OFFSET 1",
                "B|4|Bx|4;a|2|ax|1", Q.Generate(query));
        }

        [Fact]
        public void SummarizationGroupsAggregatesAndJoinsOnSqlite()
        {
            ExpressionNode cat = Q.F("Cat");
            ExpressionNode label = Q.F("Label", "U1");
            FromNode from = new FromNode(new List<object> { new JoinStatementNode("U1", Q.Cmp(Op.Equals, Q.F("Ref"), Q.F("Key", "U1"))) });
            SummarizationNode query = new SummarizationNode(null, new ProjectionNode(Q.L(cat, label, new FunctionNode(Functions.AGG_SUM, Q.F("Qty")), new FunctionNode(Functions.AGG_COUNT),
                new FunctionNode(Functions.AGG_COUNT_DISTINCT, Q.F("Ref")))), from, null, null,
                new SortSpecificationListNode(new List<SortSpecificationNode> { Q.Sort(cat, false, CollationType.NoCase), Q.Sort(label, false, CollationType.NoCase) }), null, null);

            // With a join, main-table columns are prefixed MainTable and LEFT JOIN keeps B, which
            // has no Ref. Traced: x/null is B (SUM 2, COUNT 1, COUNT DISTINCT Ref 0); y/one is D,
            // whose null Qty leaves SUM empty. A count with no argument becomes COUNT(*). The null
            // label sorts first within x.
            Q.AssertRuns("SELECT \"MainTable\".\"Cat\", \"U1\".\"Label\", SUM(\"MainTable\".\"Qty\") AS _ig_rv_alias_2, COUNT(*) AS _ig_rv_alias_3, COUNT(DISTINCT \"MainTable\".\"Ref\") AS _ig_rv_alias_4"
                + " FROM \"T\" MainTable LEFT JOIN \"U\" \"U1\" ON (\"MainTable\".\"Ref\" = \"U1\".\"Key\") GROUP BY \"MainTable\".\"Cat\", \"U1\".\"Label\""
                + " ORDER BY \"MainTable\".\"Cat\" COLLATE NOCASE ASC, \"U1\".\"Label\" COLLATE NOCASE ASC",
                "x||2|1|0;x|one|1|1|1;y|one||1|1;y|two|4|1|1", Q.Generate(query, null, true));
        }

        [Fact]
        public void SubQueriesAndMappedFunctionsRunOnSqlite()
        {
            ExpressionNode name = Q.F("Name");
            TableNode inner = Q.Table(Q.L(Q.F("Name")), Q.Cmp(Op.Equals, Q.F("Cat"), Q.C("x")));
            ExpressionNode where = new AndOperationNode(Q.L(new ValueInListNode(Q.F("Name"), new TableSubQueryNode(inner)), new FunctionNode(Functions.CONTAINS, Q.F("Ref"), Q.C("k"))));
            TableNode query = Q.Table(Q.L(name, new ScalarSubQueryNode(Q.Table(Q.L(new FunctionNode(Functions.AGG_MAX, Q.F("Qty")))))), where, new[] { Q.Sort(name) });

            // The inner subqueries restart alias numbering at 0, but placeholders keep counting
            // across them ("x" is @p0, "k" is @p1). Names with Cat x are a and B. B's Ref is null,
            // so INSTR fails for it and only a remains, paired with MAX(Qty) = 4.
            Q.AssertRuns("SELECT \"Name\", (SELECT MAX(\"Qty\") AS _ig_rv_alias_0 FROM \"T\") AS _ig_rv_alias_1 FROM \"T\""
                + " WHERE (\"Name\" IN ((SELECT \"Name\" FROM \"T\" WHERE (\"Cat\" = @p0))) AND (INSTR(\"Ref\", @p1) > 0)) ORDER BY \"Name\" ASC",
                "a|4", Q.Generate(query));
            SummarizationNode categories = new SummarizationNode(null, new ProjectionNode(Q.L(Q.F("Cat"))), new FromNode(), null, null, null, null, null);
            // A summarization with only a grouping column becomes GROUP BY without an aggregate.
            // Both categories match, so all four names are returned.
            Q.AssertRuns("SELECT \"Name\" FROM \"T\" WHERE \"Cat\" IN ((SELECT \"Cat\" FROM \"T\" GROUP BY \"Cat\"))", "a;B;c;D",
                Q.Generate(Q.Table(Q.L(name), new ValueInListNode(Q.F("Cat"), new TableSubQueryNode(categories)))));
        }

        [Theory]
        [InlineData(false, "SELECT \"Name\", ((\"Qty\" * @p0) + @p1) AS _ig_rv_alias_1 FROM \"T\" WHERE ((\"Qty\" * @p0) > @p2) ORDER BY \"Name\" ASC")]
        [InlineData(true, "WITH dataset_1 AS MATERIALIZED (SELECT \"Name\", \"Qty\", (\"Qty\" * @p1) AS \"D1\" FROM dataset), dataset_0 AS MATERIALIZED (SELECT \"Name\", \"Qty\", \"D1\", (\"D1\" + @p2) AS \"D2\" FROM dataset_1)"
            + "SELECT \"Name\", \"D2\" AS _ig_rv_alias_1 FROM dataset_0 WHERE (\"D1\" > @p0) ORDER BY \"Name\" ASC")]
        public void DefinesInlineOrAsCte(bool cte, string sql)
        {
            // D2 refers to D1, so the CTE form must produce D1 before D2.
            DefineNode d1 = new DefineNode("D1", new NumericBinaryOperationNode(NumericOperator.Multiplication, Q.F("Qty"), Q.C(10)));
            DefineNode d2 = new DefineNode("D2", new NumericBinaryOperationNode(NumericOperator.Addition, new DefineReferenceNode(d1), Q.C(1)));
            ExpressionNode name = Q.F("Name");
            TableNode query = Q.Table(Q.L(name, new DefineReferenceNode(d2)), Q.Cmp(Op.GreaterThan, new DefineReferenceNode(d1), Q.C(15)), new[] { Q.Sort(name) }, null, null, new List<DefineNode> { d1, d2 });

            // Inline, every define reference is expanded, and the 10 is @p0 in both the projection
            // and the where clause. As CTEs, each define is a MATERIALIZED layer that adds one
            // column over the previous one, starting from the dataset table. Traced: D1 = Qty * 10
            // > 15 keeps B (20) and c (40), giving D2 = 21 and 41.
            Q.AssertRuns(sql, "B|21;c|41", Q.Generate(query, Q.Sqlite().SetSupportsCTE(cte)));
        }

        [Theory]
        [InlineData(SqlParameterPlaceholderType.Positional, "((\"Cat\" = ?) AND (\"Name\" <> ?) AND (\"Name\" <> ?))", "0=x,1=x,2=it's")]
        [InlineData(SqlParameterPlaceholderType.Named, "((\"Cat\" = @p0) AND (\"Name\" <> @p0) AND (\"Name\" <> @p1))", "@p0=x,@p1=it's")]
        [InlineData(SqlParameterPlaceholderType.None, "((\"Cat\" = 'x') AND (\"Name\" <> 'x') AND (\"Name\" <> 'it''s'))", "")]
        public void ConstantsBecomePlaceholdersOrLiterals(SqlParameterPlaceholderType type, string where, string parameters)
        {
            ExpressionNode name = Q.F("Name");
            // The value "x" is used twice, which shows how each placeholder style handles repeated
            // constants.
            TableNode query = Q.Table(Q.L(name), new AndOperationNode(Q.L(Q.Cmp(Op.Equals, Q.F("Cat"), Q.C("x")), Q.Cmp(Op.NotEquals, Q.F("Name"), Q.C("x")), Q.Cmp(Op.NotEquals, Q.F("Name"), Q.C("it's")))), new[] { Q.Sort(name) });

            SqlQueryNodeResult result = Q.Generate(query, Q.Sqlite().SetParameterPlaceholderType(type));

            // Positional gives every occurrence its own ? and index key, so "x" is listed twice.
            // Named reuses @p0 for equal values. None inlines literals and doubles the quote
            // inside 'it''s'.
            Assert.Equal("SELECT \"Name\" FROM \"T\" WHERE " + where + " ORDER BY \"Name\" ASC", result.Expression);
            Assert.Equal(parameters, string.Join(",", result.Parameters.Select(p => p.Key + "=" + p.Value)));
            if (type != SqlParameterPlaceholderType.Positional)
            {
                // Only a and B have Cat x and pass both inequalities. Without a collation, "B"
                // sorts before "a".
                Assert.Equal("B;a", Q.Run(result));
            }
        }

        [Theory]
        [InlineData(null, false, "'2024-01-02 03:04:05'")]
        [InlineData("yyyy-MM-dd", false, "'2024-01-02'")]
        [InlineData(null, true, "DATETIME('2024-01-02')")]
        public void InlineDatesUseTheDialect(string format, bool useFunc, string literal)
        {
            // The literal function, when set, is used instead of the format. With neither set, the
            // default format 'yyyy-MM-dd HH:mm:ss' applies. The TimeSpan goes through the time
            // function as "01:02:03".
            SqlDialectBuilder dialect = Q.Sqlite().SetParameterPlaceholderType(SqlParameterPlaceholderType.None).SetDateTimeLiteralFormat(format)
                .SetGetDateTimeLiteralFunc(useFunc ? d => "DATETIME('" + d.ToString("yyyy-MM-dd") + "')" : null).SetGetTimeLiteralFunc(t => "TIME('" + t + "')");
            TableNode query = Q.Table(Q.L(Q.C(new DateTime(2024, 1, 2, 3, 4, 5)), Q.C(new TimeSpan(1, 2, 3)), Q.C(1.5)));
            CultureInfo culture = CultureInfo.CurrentCulture;
            // A German culture would write 1.5 as 1,5, so the expected "1.5" shows that literals
            // ignore the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("SELECT " + literal + " AS _ig_rv_alias_0, TIME('01:02:03') AS _ig_rv_alias_1, 1.5 AS _ig_rv_alias_2 FROM \"T\"", Q.Generate(query, dialect).Expression);
            }
            finally
            {
                // Restores the culture so later tests are not affected.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData(false, " LIMIT 3 OFFSET 1")]
        [InlineData(true, " OFFSET 1 LIMIT 3")]
        public void LimitAndOffsetInEitherOrder(bool offsetFirst, string tail)
        {
            // SetOffsetBeforeLimit only swaps the order of the two clauses.
            Assert.Equal("SELECT \"Name\" FROM \"T\"" + tail, Q.Generate(Q.Table(Q.L(Q.F("Name")), null, null, 3, 1), Q.Sqlite().SetOffsetBeforeLimit(offsetFirst)).Expression);
        }

        [Fact]
        public void OrdinalsAndSortKeysAddedToProjection()
        {
            // Ordinals are preferred and ORDER BY cannot take expressions, so sort keys must be
            // projected columns referred to by position.
            SqlDialectBuilder dialect = Q.Sqlite().SetPrefersOrdinals(true).SetSupportsOrderByExpressions(false);
            ExpressionNode name = Q.F("Name");
            TableNode table = Q.Table(Q.L(name), null, new[] { Q.Sort(Q.F("Qty"), true), Q.Sort(name) });
            ExpressionNode cat = Q.F("Cat");
            ExpressionNode sum = new FunctionNode(Functions.AGG_SUM, Q.F("Qty"));
            SummarizationNode summary = new SummarizationNode(null, new ProjectionNode(Q.L(cat, sum)), new FromNode(), null, null,
                new SortSpecificationListNode(new List<SortSpecificationNode> { Q.Sort(sum, true) }), null, null);

            // Qty is not projected, so it is appended as column 2 and sorted as 2 DESC. D's null
            // Qty sorts last in DESC. The summary groups by position 1 and sorts by the sum
            // already in column 2: y is 4 and x is 1 + 2 = 3.
            Q.AssertRuns("SELECT \"Name\", \"Qty\" FROM \"T\" ORDER BY 2 DESC, 1 ASC", "c|4;B|2;a|1;D|", Q.Generate(table, dialect));
            Q.AssertRuns("SELECT \"Cat\", SUM(\"Qty\") AS _ig_rv_alias_1 FROM \"T\" GROUP BY 1 ORDER BY 2 DESC", "y|4;x|3", Q.Generate(summary, dialect));
        }

        [Theory]
        [InlineData(true, "Name", null)]
        [InlineData(false, "Qty", null)]
        [InlineData(false, "Name", "Failed to generate SQL query: Collation is not supported")]
        public void LoaderAdapterPassesSqlOrReportsTheError(bool collate, string sortField, string error)
        {
            string sql = null, message = null;
            CPDictionary parameters = null;
            ExpressionNode name = Q.F("Name");
            // Sorts with NOCASE on either a string or a number field, so the test can show when
            // collation is required.
            TableNode query = Q.Table(Q.L(name), Q.Cmp(Op.Equals, Q.F("Cat"), Q.C("x")), new[] { Q.Sort(Q.F(sortField), false, CollationType.NoCase) });
            FakeSqlLoader loader = new FakeSqlLoader((s, p) => { sql = s; parameters = p; });
            // The adapter takes the built dialect; collate toggles whether COLLATE can be emitted.
            IQueryLoader adapter = new SqlQueryLoaderAdapter(loader, Q.Sqlite().SetCollate(collate).Build());

            // Generation errors reach the error callback as an exception whose message the test
            // keeps; the success callback does nothing.
            adapter.RunDataQuery(null, new RunQueryParameters(null, Q.Item("T"), query, null, Q.Fields, Q.Aliases(false)), () => { }, e => message = e.Message);

            Assert.Equal(error, message);
            if (error == null)
            {
                // With collation on, NOCASE is written. With it off, sorting the numeric Qty still
                // succeeds and simply has no COLLATE clause. Only the string sort without
                // collation fails.
                Assert.Equal("SELECT \"Name\" FROM \"T\" WHERE (\"Cat\" = @p0) ORDER BY \"" + sortField + "\"" + (collate ? " COLLATE NOCASE" : "") + " ASC", sql);
                // The loader receives the named parameters keyed exactly as written in the SQL.
                Assert.Equal("x", parameters["@p0"]);
            }
        }

        [Theory]
        [InlineData(false, "PostSummarizationFilters,NoCaseCollation,CONCATENATE,DATETRUNC,CONTAINS")]
        [InlineData(true, "PostSummarizationFilters,DATETRUNC,AggregationStDev,AggregationVariance")]
        public void DialectDerivesItsDisabilities(bool sqlite, string disabilities)
        {
            // Mapping an aggregation to null marks it unsupported.
            SqlDialectBuilder builder = sqlite ? Q.Sqlite().MapAggregationFunction(Functions.AGG_STD_DEV, null).MapAggregationFunction(Functions.AGG_VARIANCE, null) : new SqlDialectBuilder();

            // Keys come out in the listed order. The base Sqlite dialect enables collation and
            // maps CONCATENATE and CONTAINS, so those drop out. StDev and Variance appear once
            // they are mapped to null, while PostSummarizationFilters and DATETRUNC stay in both
            // cases.
            Assert.Equal(disabilities, string.Join(",", builder.Build().DeriveDisabilities().Keys));
        }

        /// <summary>
        /// Records the SQL and parameters, calls the success handler synchronously, and returns a
        /// new handle.
        /// </summary>
        private class FakeSqlLoader : ISqlQueryLoader
        {
            private readonly Action<string, CPDictionary> record;

            public FakeSqlLoader(Action<string, CPDictionary> record)
            {
                this.record = record;
            }

            public TaskHandle RunDataQuery(IServiceLocator serviceLocator, BaseDataSource dataSource, BaseDataSourceItem dataSourceItem, string sql, CPDictionary parameters, List<Field> allFields, IDataLoader loader, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler)
            {
                record(sql, parameters);
                handler();
                return new TaskHandle();
            }
        }
    }
}

/*
 * Turns a tree of query nodes into SQL text for one dialect by walking it recursively. Each Visit
 * override leaves its SQL in currentExpression, and each caller reads that field right after
 * visiting a child and splices it into its own text, so the order of visits and reads matters.
 * Constants become named parameters, numbered placeholders or escaped literals, depending on the
 * dialect, and their values collect in sqlParameters. Table and summarization nodes build SELECT,
 * FROM, WHERE, GROUP BY, ORDER BY, LIMIT and OFFSET, saving and restoring per-table state around
 * nested queries, and can put defines in front as a WITH chain. GenerateSqlQueryNodeResult is the
 * entry point and rewrites positional placeholders to "?".
 */
using Infragistics.Reveal.Core;
using Infragistics.Reveal.Core.Query;
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.ReportPlus.DataLayer;
using Infragistics.ReportPlus.DataLayer.Engine;
using Infragistics.ReportPlus.DataLayer.Engine.Util;
using Infragistics.ReportPlus.DataLayer.Providers.Sql;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Infragistics.Reveal.Core.Sql
{
	/// <summary>
	/// Generates a SQL expression for a given query node.
	/// </summary>
	internal class SqlGeneratorVisitor : QueryNodesVisitor
	{
		
		/// <summary>
		/// Sentinel returned by FindOrdinal; real ordinals start at 1, so -1 can never clash with
		/// one.
		/// </summary>
		private const int ORDINAL_NOT_FOUND = -1;
		/// <summary>
		/// Prefix of positional placeholders, followed by the parameter count at the time of
		/// adding; the regex in ReplacePlaceholders must match this exact prefix.
		/// </summary>
		private const string PARAMETER_PLACEHOLDER = ".reveal-bi-PLACEHOLDER";
        
        /// <summary>
        /// Field list used by the type-inference lambda built in the constructor to look up each
        /// field's type.
        /// </summary>
        private readonly List<Field> allFields;
		/// <summary>
		/// Maps each parameter name or placeholder to its value. Insertion order matters:
		/// ReplacePlaceholders takes values by the index written in each placeholder.
		/// </summary>
		private readonly CPDictionary sqlParameters = new CPDictionary();
		/// <summary>
		/// Maps table aliases to data source items. Its count decides whether field references get
		/// an alias prefix, and VisitFrom requires an entry under MAIN_TABLE_ALIAS.
		/// </summary>
		private readonly CPDictionary aliasToDataSourceItem;
		private readonly bool useCTE;
		/// <summary>
		/// Output slot shared by all visit methods: each visit overwrites it, so a caller must copy
		/// it before visiting the next child.
		/// </summary>
		private string currentExpression;
		/// <summary>
		/// Filled by VisitProjection while isSummarization is set and read by
		/// GenerateBaseTableExpression; VisitBaseTableExpression swaps in a fresh list for each
		/// table node.
		/// </summary>
		private List<ExpressionNode> groupByExpressions = new List<ExpressionNode>();
		private int subQueryDepth;
		private bool isSummarization;
		/// <summary>
		/// Table node whose SQL is being built; FindOrdinal looks up positions in its projection.
		/// </summary>
		private BaseTableNode currentTableNode;
		private readonly DashboardDataTypeInferenceHelper dataTypeInferenceHelper;
		private readonly SqlDialect sqlDialect;
		/// <summary>
		/// Distinct field names in first-visit order, kept for the whole life of the visitor; the
		/// WITH builder starts each dataset's column list from them.
		/// </summary>
		private readonly List<string> visitedFieldReferences = new List<string>();

        public SqlGeneratorVisitor(CPDictionary aliasToDataSourceItem, List<Field> allFields, SqlDialect sqlDialect)
		{
			this.aliasToDataSourceItem = aliasToDataSourceItem;
            this.allFields = allFields;
			this.useCTE = sqlDialect.SupportsCTE;
			this.sqlDialect = sqlDialect;

			// Resolves a field's type by name through allFields. The result drives NOCASE
			// collation and is passed to ISqlExpressionGenerator mappings.
			dataTypeInferenceHelper = new DashboardDataTypeInferenceHelper(fieldName => DashboardModelUtils.GetField(allFields, fieldName).FieldType);
		}

		public string CurrentExpression
		{
			get { return currentExpression; }
		}


		public CPDictionary SqlParameters
		{
			get { return sqlParameters; }
		}

		
		/// <summary>
		/// Replaces the parameter placeholders in the sql expression with the specified replacement string and returns them in a SqlQueryNodeResult.
		/// </summary>
		/// <param name="expression">Sql expression.</param>
		/// <param name="parameters">Parameters corresponding to placeholders.</param>
		/// <param name="replacement">Replacement string.</param>
		/// <returns>SqlQueryNodeResult. Placeholders will be reordered (in ascending order), so they're expected to correspond to elements in SqlParameters collection.</returns>
		private static SqlQueryNodeResult ReplacePlaceholders(string expression, CPDictionary parameters, string replacement)
		{
			// Captures the number after the prefix, e.g. ".reveal-bi-PLACEHOLDER2" yields "2".
			CPRegex regex = new CPRegex(@"\.reveal-bi-PLACEHOLDER(\d+)");
			CPDictionary newParameters = new CPDictionary();
            // Values come back in insertion order, so index N is the value added when the count
            // was N, the same N written into that placeholder.
            CPList parameterValues = NativeDictionaryUtility.GetValues(parameters);
            // Matches are handled left to right. For example, "a = .reveal-bi-PLACEHOLDER1 OR b =
            // .reveal-bi-PLACEHOLDER0" becomes "a = ? OR b = ?", with new parameters {"0": value1,
            // "1": value0}.
            string replacedExpression = regex.Replace(expression, regexMatch =>
			{
                LoadParameter(regexMatch, parameterValues, newParameters);
				return replacement;
			});

			return new SqlQueryNodeResult(replacedExpression, newParameters);
		}

        private static void LoadParameter(CPRegexMatch regexMatch, CPList parameterValues, CPDictionary newParameters)
		{
           int paramIndex = int.Parse(((CPRegexGroup)regexMatch.Groups[1]).Value);
		   object value = parameterValues[paramIndex];
		   // New keys are "0", "1", ... in order of appearance in the text, which is the order
		   // positional "?" markers bind.
		   newParameters.Add(newParameters.Count.ToString(), value);
		}

		#region SqlQueryNodeResult GenerateSqlQueryNodeResult(QueryNode node)

		internal SqlQueryNodeResult GenerateSqlQueryNodeResult(QueryNode node)
		{
			// Visiting fills currentExpression and sqlParameters. Named and None dialects return
			// them unchanged; only positional dialects need the rewrite.
			Visit(node);
			if(this.sqlDialect.ParameterPlaceholderType != SqlParameterPlaceholderType.Positional)
				return new SqlQueryNodeResult(this.CurrentExpression, this.SqlParameters);
			return ReplacePlaceholders(this.CurrentExpression, this.SqlParameters, "?");
		}
		#endregion

		private string GetExpressionForIdentifier(string identifier)
		{
            return EngineUtility.DelimitSqlIdentifier(identifier, this.sqlDialect.IdentifierDelimiter);
		}

		#region Boolean-to-SQL translation

		/// <summary>
		/// Generates a Sql expression for expression conjunction (AND) operation
		/// </summary>
		/// <param name="node">AndOperationNode</param>
		protected override void VisitAndOperation(AndOperationNode node)
		{
			// All operands are joined inside one pair of parentheses, e.g. three operands give "(a
			// AND b AND c)".
			this.GenerateExpression("(", node.Operands, " AND ", ")");
		}

		/// <summary>
		/// Generates a Sql expression for comparison (=, >, >=, <, <=, <>) operation.
		/// </summary>
		/// <param name="node">ComparisonNode</param>
		protected override void VisitComparisonNode(ComparisonNode node)
		{
			// The result is parenthesized, e.g. "(x >= @p0)".
			this.GenerateBinaryOperationExpression(GetSqlOperator(node.Operator), node);
		}

		private static string GetSqlOperator(ComparisonOperator op)
		{
			switch (op)
			{
				case ComparisonOperator.Equals: return "=";
				case ComparisonOperator.GreaterThan: return ">";
				case ComparisonOperator.GreaterThanOrEqual: return ">=";
				case ComparisonOperator.LessThan: return "<";
				case ComparisonOperator.LessThanOrEqual: return "<=";
				case ComparisonOperator.NotEquals: return "<>";
			}
			throw new Exception("Unknown operator " + op.ToString());
		}

		/// <summary>
		/// Generates a Sql expression for a constant value
		/// </summary>
		/// <param name="node">ConstantNode</param>
		protected override void VisitConstant(ConstantNode node)
		{
			ProcessConstantValue(node.Value);
		}

		private void ProcessConstantValue(object value)
		{
			// Null always becomes a literal null and is never turned into a parameter.
			if (value == null)
			{
				currentExpression = "null";
				return;
			}

			// Named dialects reuse an existing parameter holding an equal value of the same type,
			// so a repeated 5 maps to one "@pN". An int 5 and a long 5 don't match, and types
			// other than these seven always get a new parameter.
			if (sqlDialect.ParameterPlaceholderType == SqlParameterPlaceholderType.Named)
			{
				//Parametrizing constants - bug 110382
				KeyValuePair<string, object> paramValuePair =  this.sqlParameters.FirstOrDefault(kv => value is int && kv.Value is int && (int) kv.Value == (int) value 
                    || value is long && kv.Value is long && (long)kv.Value == (long)value 
                    || value is double && kv.Value is double && (double)kv.Value == (double)value
					|| value is float && kv.Value is float && (float)kv.Value == (float)value 
					|| value is string && kv.Value is string && (string)kv.Value == (string)value
					|| value is DateTime && kv.Value is DateTime && (DateTime)kv.Value == (DateTime)value
					|| value is TimeSpan && kv.Value is TimeSpan && (TimeSpan)kv.Value == (TimeSpan)value);
				// The default pair has a null key, which means no match was found.
				if (paramValuePair.Equals(default(KeyValuePair<string, object>)))
				{
                    if (this.sqlDialect.GetTimeParameterValueFunc != null && value is TimeSpan)
                    {
                        var ts = (TimeSpan)value;
                        value = this.sqlDialect.GetTimeParameterValueFunc(ts);
                    }

					// Both lines read Count before the Add, so the first parameter is "@p0", the
					// next "@p1", and so on.
					this.currentExpression = "@p" + this.sqlParameters.Count.ToString();
					this.SqlParameters.Add("@p" + this.sqlParameters.Count.ToString(), value);
				}
				else
					this.currentExpression = paramValuePair.Key;
			}
			else if(sqlDialect.ParameterPlaceholderType == SqlParameterPlaceholderType.Positional)
			{
				// Positional dialects never reuse values: each "?" binds exactly one value, so
				// every constant gets its own placeholder.
				if (this.sqlDialect.GetTimeParameterValueFunc != null && value is TimeSpan)
				{
					var ts = (TimeSpan)value;
					value = this.sqlDialect.GetTimeParameterValueFunc(ts);
				}

				// For example, a third constant becomes ".reveal-bi-PLACEHOLDER2" and is added
				// under that same key.
				string placeHolder = PARAMETER_PLACEHOLDER + this.sqlParameters.Count.ToString();
				this.currentExpression = placeHolder;
				this.SqlParameters.Add(placeHolder, value);
			}
			else if(sqlDialect.ParameterPlaceholderType == SqlParameterPlaceholderType.None)
			{
				//escape necessary string characters.
				if (value is string)
				{
					string val = (string)value;
					// Embedded quotes are doubled, so it's becomes 'it''s'.
					this.currentExpression = "'" + val.Replace("'", "''") + "'";
				}
				else if (value is TimeSpan)
				{
					TimeSpan val = (TimeSpan)value;
					// Uses the dialect's time literal function if it has one; otherwise falls back
					// to the TimeSpan's own ToString text.
					if (sqlDialect.GetTimeLiteralFunc != null)
						this.currentExpression = this.sqlDialect.GetTimeLiteralFunc(val);
					else currentExpression = value.ToString();
				}
				else if (value is DateTime)
				{
                    if (sqlDialect.GetDateTimeLiteralFunc != null)
                        this.currentExpression = this.sqlDialect.GetDateTimeLiteralFunc((DateTime)value);
					else
					{
						// Fallback: formats with the dialect's DateTimeLiteralFormat and wraps the
						// result in single quotes.
						var formatter = new NativeSqlBaseDateTimeFormatter(sqlDialect.DateTimeLiteralFormat, null, null);
						this.currentExpression = "'" + formatter.FormatDateTime((DateTime) value) + "'";
					}
				}
                else
                    this.currentExpression = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
		#endregion

		#region DefineNode
		/// <summary>
		/// For SQLite
		/// </summary>
		/// <param name="node"></param>
		protected override void VisitDefine(DefineNode node)
        {
            // A define visited directly renders as its expression alone; references to it are
            // handled by VisitDefineReference.
            Visit(node.Expression);
		}
		#endregion

		#region DefineReferenceNode
        protected override void VisitDefineReference(DefineReferenceNode node)
		{
			// With CTEs, a define is a column of a WITH dataset, so a reference is just its
			// delimited name. Otherwise the define's expression is inlined wherever it is
			// referenced.
			if (this.useCTE)
			{
				currentExpression = GetExpressionForIdentifier(node.ReferencedDefine.Name);
				return;
			}

			this.Visit(node.ReferencedDefine);
		}
		#endregion

		#region DefinesListNode
        /// <summary>
        /// Emits nothing and leaves currentExpression unchanged; GenerateBaseTableExpression
        /// renders defines itself.
        /// </summary>
        protected override void VisitDefinesList(DefinesListNode node)
        {
		}
		#endregion

		#region FieldReferenceNode
        protected override void VisitFieldReference(FieldReferenceNode node)
		{
			// Names are qualified only when more than one data source item exists; a field with no
			// alias belongs to the main table.
			if (this.aliasToDataSourceItem.Count > 1)
			{
				string alias = node.TableAlias;
				if(alias == null)
					alias = FromNode.MAIN_TABLE_ALIAS;

				// Renders as the delimited alias, a dot and the delimited field name.
				currentExpression = GetExpressionForIdentifier(alias) + "." + GetExpressionForIdentifier(node.FieldName);
			}
			else
				currentExpression = GetExpressionForIdentifier(node.FieldName);

			// Only the field name is recorded, so the same name on two tables is listed once.
			if (!visitedFieldReferences.Contains(node.FieldName))
				visitedFieldReferences.Add(node.FieldName);
		}
		#endregion

		#region FunctionNode
		protected override void VisitFunction(FunctionNode node)
		{
			string functionName = node.FunctionName;
			//First look for functions...
			object functionMappingValue = this.sqlDialect.Functions.Get(functionName);
			//Then look for aggregations...
			object aggrFunctionMappingValue = this.sqlDialect.AggregationFunctions.Get(functionName);
			//Finally, standard functions...

			if (functionMappingValue != null)
			{
				// A string mapping is the SQL function name to call with the rendered parameters.
				if(functionMappingValue is string)
				{
					this.GenerateFunctionInvocationExpression((string)functionMappingValue, node.Parameters);
				}
				else if(functionMappingValue is ISqlExpressionGenerator)
				{
					// Generate expressions first and pass the results to ISqlExpressionGenerator
					List<string> sqlExpressions = new List<string>();
					// Each parameter's SQL is captured right after it is visited, because the next
					// visit overwrites currentExpression.
					foreach (ExpressionNode parameterNode in node.Parameters)
					{
						this.Visit(parameterNode);
						sqlExpressions.Add(this.currentExpression);
					}
					// The generator receives the node, the rendered arguments, the raw parameter
					// nodes and the type-inference delegate.
					this.currentExpression = ((ISqlExpressionGenerator)functionMappingValue).GenerateExpression(node, sqlExpressions, node.Parameters, dataTypeInferenceHelper.GetDashboardDataType);
				}
				else throw new Exception("Unsupported function mapping type: " + functionMappingValue?.ToString());
			}
			else if (aggrFunctionMappingValue != null)
			{
				if(aggrFunctionMappingValue is string)
				{
					string functionMappingName = (string)aggrFunctionMappingValue;
					// COUNT and COUNT DISTINCT need special argument forms; all other aggregations
					// are plain calls.
					if (functionName == Functions.AGG_COUNT)
					{
						this.GenerateFunctionCountExpression(functionMappingName, node.Parameters);
					}
					else if (functionName == Functions.AGG_COUNT_DISTINCT)
					{
						this.GenerateFunctionCountDistinctExpression(functionMappingName, node.Parameters);
					}
					else
					{
						this.GenerateFunctionInvocationExpression(functionMappingName, node.Parameters);
					}
				}
				else throw new Exception("Unsupported aggregation function mapping type: " + aggrFunctionMappingValue?.ToString());
			}
			else if (functionName == Functions.AND)
				this.GenerateExpression("(", node.Parameters, " AND ", ")");
			else if (functionName == Functions.OR)
				this.GenerateExpression("(", node.Parameters, " OR ", ")");
			else throw new Exception("unsupported function " + functionName);
		}

		private void GenerateFunctionCountExpression(string name, List<ExpressionNode> parameters)
		{
			// Without parameters, renders as the mapped name followed by "(*)".
			if (parameters.Count > 0)
				this.GenerateFunctionInvocationExpression(name, parameters);
			else this.currentExpression = name + "(*)";
		}

		private void GenerateFunctionCountDistinctExpression(string name, List<ExpressionNode> parameters)
		{
			// For example, mapped name "COUNT" with parameter x gives "COUNT(DISTINCT x)".
			this.GenerateExpression(name + "(DISTINCT ", parameters, ", ", ")");
		}

		private void GenerateFunctionInvocationExpression(string functionName, List<ExpressionNode> parameters)
		{
			this.GenerateExpression(functionName + "(", parameters, ", ", ")");
		}
		#endregion

		/// <summary>
		/// Visits each sub-expression in order and appends its SQL, putting the separator only
		/// between items; an empty list gives just prefix and suffix.
		/// </summary>
		private void GenerateExpression(string prefix, List<ExpressionNode> subExpressions, string subExprSeparator, string suffix)
		{
			StringBuilder strb = new StringBuilder();
			strb.Append(prefix);
			for (int i = 0; i < subExpressions.Count; i++ )
			{
				if (i > 0)
					strb.Append(subExprSeparator);

				this.Visit(subExpressions[i]);
				strb.Append(currentExpression);
			}


			strb.Append(suffix);
			currentExpression = strb.ToString();
		}

		#region IsNotNullNode
        protected override void VisitIsNotNull(IsNotNullNode node)
        {
            // Renders as "((x) IS NOT NULL)", with outer parentheses, unlike VisitIsNull.
            StringBuilder strb = new StringBuilder();
            strb.Append("(");
            strb.Append("(");
            this.Visit(node.Operand);
            strb.Append(currentExpression);
            strb.Append(")");
            strb.Append(" IS NOT NULL");
            strb.Append(")");
            this.currentExpression = strb.ToString();
        }
		#endregion

		#region IsNullNode
        protected override void VisitIsNull(IsNullNode node)
        {
            // Renders as "(x) IS NULL", without outer parentheses.
            StringBuilder strb = new StringBuilder();
            strb.Append("(");
            this.Visit(node.Operand);
            strb.Append(currentExpression);
            strb.Append(") IS NULL");
            this.currentExpression = strb.ToString();
        }
        #endregion

		#region Boolean unary operator

		protected override void VisitNot(NotNode node)
		{
			// Renders as "NOT(expr)".
			this.GenerateUnaryOperationExpression("NOT", node);
		}
		#endregion

		/// <summary>
		/// Generates a Sql expression for numeric binary operation.
		/// </summary>
		/// <param name="node">NumericBinaryOperationNode</param>
		protected override void VisitNumericBinaryOperation(NumericBinaryOperationNode node)
		{
			// SQLite has no exponentiation operator (^), so use the POW function instead
			if (node.Operator == NumericOperator.Exponentiation)
			{
				// Exponentiation is always rendered as POW(a, b), so this method never uses the
				// "^" entry below.
				this.GenerateFunctionInvocationExpression("POW", new List<ExpressionNode>{ node.LeftOperand, node.RightOperand });
			}
			else
			{
				this.GenerateBinaryOperationExpression(GetSqlNumericOperator(node.Operator), node);
			}
		}

		private static string GetSqlNumericOperator(NumericOperator op)
		{
			switch (op)
			{
				case NumericOperator.Addition: return "+";
				case NumericOperator.Subtraction: return "-";
				case NumericOperator.Exponentiation: return "^";
				case NumericOperator.Division: return "/";
				case NumericOperator.Multiplication: return "*";
			}
			throw new Exception("Unknown operator " + op.ToString());
		}

		/// <summary>
		/// Renders as the operator followed by the parenthesized operand, e.g. "NOT(x)".
		/// </summary>
		private void GenerateUnaryOperationExpression(string op, UnaryOperationNode node)
		{
			StringBuilder strb = new StringBuilder();
			strb.Append(op);
			strb.Append("(");
			this.Visit(node.Operand);
			strb.Append(currentExpression);
			strb.Append(")");
			currentExpression = strb.ToString();
		}

		/// <summary>
		/// The left operand's SQL is appended before the right operand is visited, since both
		/// visits write currentExpression; e.g. "(a + b)".
		/// </summary>
		private void GenerateBinaryOperationExpression(string op, BinaryOperationNode node)
		{
			StringBuilder strb = new StringBuilder();
			strb.Append("(");
			this.Visit(node.LeftOperand);
			strb.Append(currentExpression);
			strb.Append(" ");
			strb.Append(op);
			strb.Append(" ");
			this.Visit(node.RightOperand);
			strb.Append(currentExpression);
			strb.Append(")");
			currentExpression = strb.ToString();
		}

		/// <summary>
		/// Generates a Sql expression for numeric unary operation.
		/// </summary>
		/// <param name="node">NumericUnaryOperationNode</param>
		protected override void VisitNumericUnaryOperation(NumericUnaryOperationNode node)
		{
			// The sign is put directly in front without parentheses, e.g. "-x"; compound operands
			// from binary operations already carry their own parentheses.
			StringBuilder strb = new StringBuilder();
			switch (node.Operator)
			{
				case NumericUnaryOperator.Plus: strb.Append("+"); break;
				case NumericUnaryOperator.Minus: strb.Append("-"); break;
				default: throw new Exception("Unknown unary operator " + node.Operator.ToString());
			}
			this.Visit(node.Operand);
			strb.Append(currentExpression);

			currentExpression = strb.ToString();
		}

		#region ProjectionNode
		protected override void VisitProjection(ProjectionNode node)
		{
			// Items that are not plain field references get positional aliases, e.g. SUM(x) in
			// third place becomes "SUM(x) AS _ig_rv_alias_2"; field references keep their own
			// names.
			StringBuilder sb = new StringBuilder();

			sb.Append("SELECT ");
			for (int i = 0; i < node.FieldList.Count; i++)
			{
				ExpressionNode e = node.FieldList[i];
				// In a summarization, every item without an aggregate is queued for GROUP BY, in
				// projection order.
				if (this.isSummarization && !e.HasAggregateFunction())
				{
					// all non-aggregate fields in a summarization query go to group by
					this.groupByExpressions.Add(e);
				}
				this.Visit(e);
				if (i > 0)
					sb.Append(", ");

				sb.Append(currentExpression);
				if (!(e is FieldReferenceNode))
				{
					//Use unique column names only for computations or fields that belong to the same table
					sb.Append(" AS ");
					sb.Append("_ig_rv_alias_");
					sb.Append(i);
				}
			}
			currentExpression = sb.ToString();
		}
		#endregion

		#region FromNode
        protected override void VisitFrom(FromNode node)
		{
			StringBuilder sb = new StringBuilder();
			// The main table must be registered under MAIN_TABLE_ALIAS; the entry is cast to
			// BaseDataSourceItem.
			var mainDsi = (BaseDataSourceItem)this.aliasToDataSourceItem[FromNode.MAIN_TABLE_ALIAS];

			string mainTableName = GetCustomQueryOrTableName(mainDsi);

			sb.Append(mainTableName);
			// The main table alias is written only when there are joins.
			if (node.JoinStatements.Count > 0)
			{
				sb.Append(" ");
				sb.Append(FromNode.MAIN_TABLE_ALIAS);
				foreach (JoinStatementNode joinStatement in node.JoinStatements)
				{
					this.Visit(joinStatement);
					sb.Append(" ");
					sb.Append(currentExpression);
				}
			}
			this.currentExpression = sb.ToString();
		}

		private String GetCustomQueryOrTableName(BaseDataSourceItem dsi)
		{
			string query = SqlBasedDataSourceHelper.GetCustomQuery(dsi);
			// A custom query is wrapped in parentheses as a derived table; otherwise the table
			// property is delimited.
			if (query == null)
				return GetExpressionForIdentifier((string)dsi.Properties.GetObjectValue(EngineConstants.TablePropertyName));

			return "(" + query + ")";
			
		}
		#endregion


		#region JoinStatementNode
        /// <summary>
        /// Every join is a LEFT JOIN: the table or custom query looked up by TableId, aliased as
        /// the delimited TableId, then " ON " and the rendered condition.
        /// </summary>
        protected override void VisitJoinStatement(JoinStatementNode node)
		{
			var tableId = node.TableId;
			var joinTable = this.aliasToDataSourceItem[tableId];

			StringBuilder strb = new StringBuilder();
			string quotedTableId = GetExpressionForIdentifier(node.TableId);
			strb.Append("LEFT JOIN ");
			strb.Append(GetCustomQueryOrTableName((BaseDataSourceItem)joinTable));
			strb.Append(" ");
			strb.Append(quotedTableId);

			this.Visit(node.Condition);

			strb.Append(" ON ");
			strb.Append(currentExpression);
			
			currentExpression = strb.ToString();
		}
		#endregion

		#region ScalarSubQueryNode
		/// <summary>
		/// Generates a Sql expression for a scalar sub-query.
		/// </summary>
		/// <param name="node">ScalarSubQueryNode</param>
        protected override void VisitScalarSubQuery(ScalarSubQueryNode node)
		{
			GenerateSubQueryExpression(node);
		}
		#endregion

		#region SortSpecificationListNode
        protected override void VisitSortSpecificationList(SortSpecificationListNode node)
		{
			StringBuilder sb = new StringBuilder();
			List<SortSpecificationNode> sortSpecificationList = node.SortSpecificationList;
			// ORDER BY is written only for a non-empty list; the leading space lets the caller
			// append the text directly.
			if (sortSpecificationList.Count > 0)
			{
				sb.Append(" ORDER BY ");
			}
			for (int i = 0; i < sortSpecificationList.Count; i++ )
			{
				if (i > 0)
					sb.Append(", ");

				SortSpecificationNode sn =  sortSpecificationList[i];
				this.VisitSortSpecification(sn);
				sb.Append(currentExpression);
			}
			currentExpression = sb.ToString();
		}

		protected override void VisitSortSpecification(SortSpecificationNode sortNode)
		{
			StringBuilder sb = new StringBuilder();

			int ordinal = ORDINAL_NOT_FOUND;
			// When the dialect prefers ordinals, a sort key found in the current projection is
			// written as its 1-based position.
			if (this.sqlDialect.PrefersOrdinals)
				ordinal = FindOrdinal(sortNode.SortKey);

			if (ordinal == ORDINAL_NOT_FOUND)
			{
				this.Visit(sortNode.SortKey);
				sb.Append(currentExpression);
			}
			else
				sb.Append(ordinal);

			// Case-insensitive sorting applies only to keys whose inferred type is String; a
			// dialect without COLLATE support throws here.
			if (sortNode.Collation == CollationType.NoCase && this.dataTypeInferenceHelper.GetDashboardDataType(sortNode.SortKey) == DashboardDataType.String)
			{
				//perform case insensitive sorting
				if (this.sqlDialect.Collate )
					sb.Append(" COLLATE NOCASE");
				else throw new Exception("Collation is not supported");
	
			}

			sb.Append(" ");
			sb.Append(sortNode.IsDescending? "DESC" : "ASC");

			currentExpression = sb.ToString();
		}

		/// <summary>
		/// Returns the 1-based position of node in the current table's projection (the second item
		/// gives 2), or ORDINAL_NOT_FOUND. Needs currentTableNode, which VisitBaseTableExpression
		/// sets.
		/// </summary>
		private int FindOrdinal(ExpressionNode node)
		{
			int ordinal = ORDINAL_NOT_FOUND;
			var fieldList = this.currentTableNode.Projection.FieldList;
			for (int i = 0; i < fieldList.Count; i++)
			{
				if (fieldList[i] == node)
				{
					ordinal = i + 1;
					break;
				}
			}
			return ordinal;
		}
		#endregion

		#region StringConcatenation

        protected override void VisitStringConcat(StringConcatNode node)
		{
			// String concatenation is rewritten as the CONCATENATE function, so it resolves
			// through the dialect's function mappings in VisitFunction.
			this.Visit(new FunctionNode(Functions.CONCATENATE, node.LeftOperand, node.RightOperand));
		}

		#endregion


		#region SummarizationNode

        protected override void VisitSummarization(SummarizationNode node)
		{
			// The flag is restored afterwards, so an enclosing query keeps its own mode after a
			// nested one.
			var summarizationOld = this.isSummarization;
			this.isSummarization = true;
			this.VisitBaseTableExpression(node);
			this.isSummarization = summarizationOld;
		}
		#endregion

		#region TableNode

        protected override void VisitTable(TableNode node)
		{
			var summarizationOld = this.isSummarization;
			this.isSummarization = false;
			this.VisitBaseTableExpression(node);
			this.isSummarization = summarizationOld;
		}

		private void VisitBaseTableExpression(BaseTableNode node)
        {
            // A dialect that can't ORDER BY expressions must use ordinals, so sort keys missing
            // from the projection are appended as extra columns. For example, projection [a, b]
            // sorted by c becomes [a, b, c] and sorts by 3.
            if (!this.sqlDialect.SupportsOrderByExpressions)
			{
				if (!this.sqlDialect.PrefersOrdinals)
					throw new Exception("Unsupported dialect: needs preferOrdinals=true");

				/*
					for SQLite we need to transform the query by including the order by sort exrpessions in
					the projection clause and use ordinals for the order by section instead.
				*/
				var projectionFieldList = node.Projection.FieldList;
				var fieldList = new List<ExpressionNode>(projectionFieldList);
				var sortSpecList = node.SortSpecificationList?.SortSpecificationList;

				for (int i = 0; i < sortSpecList?.Count; i++)
				{
					ExpressionNode sortExpression = sortSpecList[i].SortKey;
					if (!projectionFieldList.Contains(sortExpression))
						fieldList.Add(sortExpression);
				}
				if (fieldList.Count > projectionFieldList.Count)
				{
					var projection = new ProjectionNode(fieldList);
                    // The node is replaced by the query returned by QueryByReplacing with the
                    // widened projection; this happens only when a column was added.
                    node = node.Projection.QueryByReplacing(projection, new List<object> { node });
                }
			}

			// Saving and restoring lets nested sub-queries keep their own ordinal lookups and
			// GROUP BY lists without disturbing the outer query.
			var savedTableNode = this.currentTableNode;
			var savedGroupByExpressions = this.groupByExpressions;
			this.currentTableNode = node;
			this.groupByExpressions = new List<ExpressionNode>();
			this.GenerateBaseTableExpression(node);
			this.currentTableNode = savedTableNode;
			this.groupByExpressions = savedGroupByExpressions;
		}

        private void GenerateBaseTableExpression(BaseTableNode node)
        {
			// A WITH clause is built only when the dialect supports CTEs and the node has at least
			// one define.
			bool useCTEForDefines = useCTE && node.DefinesList != null && node.DefinesList.List.Count > 0;
			// SELECT ...
            StringBuilder sb = new StringBuilder();
            // The projection is visited first: it fills groupByExpressions for GROUP BY and
            // records field names for the WITH column lists.
            this.VisitProjection(node.Projection);
            sb.Append(currentExpression);
            // FROM xxx
            sb.Append(" FROM ");
            if (useCTEForDefines)
            {
                // With defines, the main query reads from dataset_0, the last dataset in the WITH
                // chain.
                sb.Append("dataset_0");
            }
            else
            {
                this.VisitFrom(node.From);
                sb.Append(currentExpression);
            }
			//WHERE ...
            ExpressionNode searchCondition = node.SearchCondition;
            if (searchCondition != null)
            {
                sb.Append(" WHERE ");
                this.Visit(searchCondition);
                sb.Append(currentExpression);
            }
			//GROUP BY ...
			if (groupByExpressions.Count > 0)
			{
				sb.Append(" GROUP BY ");
				for(int i = 0; i < groupByExpressions.Count; i++)
				{
					if (i > 0)
						sb.Append(", ");
					int ordinal = ORDINAL_NOT_FOUND;
					// GROUP BY uses projection ordinals the same way ORDER BY does.
					if (sqlDialect.PrefersOrdinals)
						ordinal = FindOrdinal(groupByExpressions[i]);

					if (ordinal == ORDINAL_NOT_FOUND)
					{
						Visit(groupByExpressions[i]);
						sb.Append(currentExpression);
					}
					else
						sb.Append(ordinal);
				}
			}
			//ORDER BY ...
			if (node.SortSpecificationList != null)
			{
				this.VisitSortSpecificationList(node.SortSpecificationList);
				sb.Append(currentExpression);
			}
	
			// The dialect decides whether OFFSET or LIMIT is written first.
			if(this.sqlDialect.OffsetBeforeLimit)
			{
				this.AppendOffset(sb, node);
				this.AppendLimit(sb, node);
			}
			else
			{
				this.AppendLimit(sb, node);
				this.AppendOffset(sb, node);
			}

            if (useCTEForDefines)
            {
				var mainQuery = sb.ToString();
                // Defines are split into levels: a new level starts when a define references one
                // already in the current level, since a dataset can only use columns of the
                // dataset it selects from. For defines A, B using A, and plain C, A is in level 0
                // and B and C are in level 1.
                var definesPerWithIndex = new List<List<DefineNode>>();
                var currentDefinesList = new List<DefineNode>();
                definesPerWithIndex.Add(currentDefinesList);
                var defToExpressionMap = new Dictionary<string, string>();
                int currentDefineIndex = 0;
                foreach (DefineNode dn in node.DefinesList.List)
                {
                    DFSVisitor.Visit(dn.Expression, (path, desc) =>
                    {
                        if (desc is DefineReferenceNode defRef
                            && currentDefinesList.FirstOrDefault(tmpDef => tmpDef.Name == defRef.ReferencedDefine.Name) != null)
                        {
                            currentDefinesList = new List<DefineNode>();
                            definesPerWithIndex.Add(currentDefinesList);
                            currentDefineIndex++;
                        }
                        return true;
                    });
                    currentDefinesList.Add(dn);
                    // Each define's SQL is rendered once and stored by name for the WITH builder.
                    Visit(dn.Expression);
                    defToExpressionMap[dn.Name] = this.currentExpression;
                }
				sb = new StringBuilder();
                // Levels are numbered downward: the first level is dataset_{n-1} and the last is
                // dataset_0.
                int i = definesPerWithIndex.Count - 1;
                // Column lists start with every field visited so far and grow with each level's
                // define names, so later datasets pass earlier columns through.
                var currentFieldsList = new List<string>(visitedFieldReferences);
                sb.Append("WITH ");
                foreach (var l in definesPerWithIndex)
                {
                    sb.Append("dataset_");
                    sb.Append(i);
                    sb.Append(" AS MATERIALIZED (");
                    sb.Append("SELECT ");
                    string prev = string.Join(", ", currentFieldsList.Select(GetExpressionForIdentifier));
                    sb.Append(prev);
					if (prev.Length > 0)
						sb.Append(", ");
					
					for (int j = 0; j < l.Count; j++)
                    {
                        var dn = l[j];
						if (j > 0)
							sb.Append(", ");
                        sb.Append(defToExpressionMap[dn.Name]);
                        sb.Append(" AS ");
                        sb.Append(GetExpressionForIdentifier(dn.Name));
                        currentFieldsList.Add(dn.Name);
                    }
                    sb.Append(" FROM dataset");
                    // Each dataset after the first reads from the one numbered just above it; the
                    // first reads from "dataset". With two levels: dataset_1 selects the fields
                    // and A from dataset, then dataset_0 selects those columns plus B from
                    // dataset_1.
                    if (i < definesPerWithIndex.Count - 1)
                        sb.Append("_").Append(i + 1);
                    sb.Append(")");
                    if (i > 0)
                        sb.Append(", ");
                    i--;
                }
                // The WITH prefix goes directly before the main SELECT; no comma follows the last
                // dataset because i has reached 0.
                currentExpression = sb + mainQuery;
            }
			else
			{
				currentExpression = sb.ToString();
			}
		}

		private void AppendLimit(StringBuilder strb, BaseTableNode node)
		{
			// LIMIT is written only when Limit is set.
			if (!NativeNullableUtility.IsNullInt(node.Limit))
			{
				strb.Append(" LIMIT " + node.Limit.ToString());
			}
		}

		private void AppendOffset(StringBuilder strb, BaseTableNode node)
		{
			if (!NativeNullableUtility.IsNullInt(node.Offset))
			{
				// Dialects may override the OFFSET keyword; "OFFSET" is the default.
				var offsetKeyword = sqlDialect.OffsetKeyword ?? "OFFSET";
				strb.Append($" {offsetKeyword} {node.Offset}");
			}
		}
		#endregion

		#region TableSubQueryNode
		/// <summary>
		/// Generates a Sql expression for a tabular sub-query, that is a query that returns a reference to a table instead of a single value (such as scalar sub-query).
		/// </summary>
		/// <param name="node">TableSubQueryNode</param>
        protected override void VisitTableSubQuery(TableSubQueryNode node)
		{
			GenerateSubQueryExpression(node);
		}
		#endregion

		private void GenerateSubQueryExpression(SubQueryNode node)
		{
			this.subQueryDepth++;

			StringBuilder strb = new StringBuilder();
			// The nested query is wrapped in parentheses.
			strb.Append("(");
			this.Visit(node.QueryTableExpression);
			strb.Append(currentExpression);
			strb.Append(")");
			this.currentExpression = strb.ToString();

			this.subQueryDepth--;
		}

		#region ValueInListNode
		/// <summary>
		/// Generates a Sql expression for a check that an expression is from a list of values (such as (A, B, C)) or a sub-query.
		/// </summary>
		/// <param name="node">ValueInListNode</param>
        protected override void VisitValueInList(ValueInListNode node)
		{
			StringBuilder strb = new StringBuilder();
			// Renders as "x IN (...)". A sub-query adds its own parentheses inside, e.g. "x IN
			// ((SELECT ...))", and an empty value list gives "x IN ()".
			this.Visit(node.Operand);
			strb.Append(currentExpression);
			strb.Append(" IN (");
			if (node.TableSubQuery != null)
			{
				GenerateSubQueryExpression(node.TableSubQuery);
				strb.Append(currentExpression);
			}
			else
			{
				for (int i = 0; i < node.Values.Count; i++)
				{
					object value = node.Values[i];
					
					// Each listed value goes through the same constant handling, becoming a
					// parameter or a literal according to the dialect.
					ProcessConstantValue(value);
					if (i > 0)
						strb.Append(", ");

					strb.Append(currentExpression);
				}
			}
			strb.Append(")");
			currentExpression = strb.ToString();
		}
		#endregion

		#region Functions support

		/// <summary>
		/// Joins SQL arguments that are already rendered, e.g. "ROUND" with ["x", "2"] gives
		/// "ROUND(x, 2)".
		/// </summary>
		internal static string GetFunctionInvocationExpression(string functionName, List<string> parameters)
		{
			return GetExpression(functionName + "(", parameters, ", ", ")");
		}

		/// <summary>
		/// Same layout as GenerateExpression, but it appends ready-made strings without visiting
		/// anything.
		/// </summary>
		internal static string GetExpression(string prefix, List<string> subExpressions, string subExprSeparator, string suffix)
		{
			StringBuilder strb = new StringBuilder();
			strb.Append(prefix);
			for (int i = 0; i < subExpressions.Count; i++)
			{
				if (i > 0)
					strb.Append(subExprSeparator);

				strb.Append(subExpressions[i]);
			}


			strb.Append(suffix);
			return strb.ToString();
		}
		#endregion

	}
}

/*
 * Describes how one SQL database writes its queries: how identifiers are delimited, how nulls are
 * ordered, the LIMIT/OFFSET syntax, how date and time literals and parameters are formatted, which
 * functions and aggregations exist and what they are called, CTE support and the parameter
 * placeholder style. SqlDialectBuilder starts from defaults, which chained setters change, and
 * Build passes every collected value to the SqlDialect constructor. DeriveDisabilities then reads
 * the finished dialect and lists the features it cannot support: post-summarization filters,
 * case-insensitive collation when Collate is off, each known function with no mapping, and each
 * aggregation mapped to null.
 */
using System;

namespace Infragistics.Reveal.Core.Sql
{
#pragma warning disable CA1724
    /// <summary>
    /// Outside code can only read the settings, because every property has a private setter and
    /// only the constructor assigns them.
    /// </summary>
    public class SqlDialect
#pragma warning restore CA1724
    {
        /// <summary>
        /// Build passes its arguments by position, so this parameter order and the argument order
        /// in Build must stay the same; most parameters are bools, so swapping two of them still
        /// compiles but silently changes the dialect.
        /// </summary>
        public SqlDialect(
            ReportPlus.DataLayer.Engine.Util.SqlIdentifierDelimiterType identifierDelimiter,
            bool nullsFirstLast,
            NullSortingBehavior nullSortingBehavior,
            bool ansiSqlLimit,
            bool supportsOffset,
            bool collate,
            string offsetKeyword,
            bool supportsOrderByExpressions,
            string dateTimeLiteralFormat,
            Func<DateTime, string> getDateTimeLiteralFunc,
            Func<TimeSpan, string> getTimeLiteralFunc,
            Func<TimeSpan, object> getTimeParameterValueFunc,
            bool prefersOrdinals,
            CPDictionary functions,
            CPDictionary aggregationFunctions,
            bool supportsCTE,
            SqlParameterPlaceholderType parameterPlaceholderType,
            bool offsetBeforeLimit )
        {
            IdentifierDelimiter = identifierDelimiter;
            NullsFirstLast = nullsFirstLast;
            NullSortingBehavior = nullSortingBehavior;
            AnsiSqlLimit = ansiSqlLimit;
            SupportsOffset = supportsOffset;
            Collate = collate;
            OffsetKeyword = offsetKeyword;
            SupportsOrderByExpressions = supportsOrderByExpressions;
            DateTimeLiteralFormat = dateTimeLiteralFormat;
            GetDateTimeLiteralFunc = getDateTimeLiteralFunc;
            GetTimeLiteralFunc = getTimeLiteralFunc;
            GetTimeParameterValueFunc = getTimeParameterValueFunc;
            PrefersOrdinals = prefersOrdinals;
            Functions = functions;
            AggregationFunctions = aggregationFunctions;
            SupportsCTE = supportsCTE;
            ParameterPlaceholderType = parameterPlaceholderType;
            OffsetBeforeLimit = offsetBeforeLimit;
        }

        public ReportPlus.DataLayer.Engine.Util.SqlIdentifierDelimiterType IdentifierDelimiter { get; private set; }
        public bool NullsFirstLast { get; private set; }
        public NullSortingBehavior NullSortingBehavior { get; private set; }
        public bool AnsiSqlLimit { get; private set; }
        public bool SupportsOffset { get; private set; }
        public bool Collate { get; private set; }
        public string OffsetKeyword { get; private set; }
        public bool SupportsOrderByExpressions { get; private set; }
        public string DateTimeLiteralFormat { get; private set; }
        public Func<DateTime, string> GetDateTimeLiteralFunc { get; private set; }
        public Func<TimeSpan, string> GetTimeLiteralFunc { get; private set; }
        public Func<TimeSpan, object> GetTimeParameterValueFunc { get; private set; }
        public bool PrefersOrdinals { get; private set; }
        /// <summary>
        /// Keyed by function name; the builder stores either a replacement name as a string or an
        /// ISqlExpressionGenerator here, so the values are of mixed types.
        /// </summary>
        public CPDictionary Functions { get; private set; }
        /// <summary>
        /// Keyed by aggregation name with the SQL function name as the value; a null value marks
        /// that aggregation as unsupported in DeriveDisabilities.
        /// </summary>
        public CPDictionary AggregationFunctions { get; private set; }
        public bool SupportsCTE { get; private set; }
        public SqlParameterPlaceholderType ParameterPlaceholderType { get; private set; }
        public bool OffsetBeforeLimit { get; private set; }

        /// <summary>
        /// Builds a new dictionary of disabled features on each call, using the Disabilities
        /// helpers, so repeated calls do not share results.
        /// </summary>
        internal CPDictionary DeriveDisabilities()
        {
            CPDictionary disabilities = new CPDictionary();

            // Added for every dialect, whatever its other settings.
            Disabilities.AddDisability( disabilities, Disabilities.PostSummarizationFilters );

            if ( !Collate )
                Disabilities.AddDisability( disabilities, Disabilities.NoCaseCollation );

            // Checks each name in the global function list and disables it when Functions has no
            // key for that name; the kind of value stored under the key is not checked.
            for ( int i = 0; i < Core.Functions.allFunctions.Count; i++ )
            {
                string funcName = ( string )Core.Functions.allFunctions[ i ];
                if ( !Functions.ContainsKey( funcName ) )
                    Disabilities.AddDisability( disabilities, funcName );
            }

            // Only keys that are present are checked, and only a null value disables one. For
            // example, MapAggregationFunction(Functions.AGG_STD_DEV, null) adds the disability for
            // the dashboard aggregation type of AGG_STD_DEV, while a key that was never mapped
            // adds nothing here.
            CPList aggrFuncKeys = NativeDictionaryUtility.GetKeys( AggregationFunctions );
            for ( int aggrFuncIndex = 0; aggrFuncIndex < aggrFuncKeys.Count; aggrFuncIndex++ )
            {
                string aggregationType = ( string )aggrFuncKeys[ aggrFuncIndex ];
                if ( AggregationFunctions[ aggregationType ] == null )
                    Disabilities.AddAggregationTypeDisability( disabilities, Core.Functions.GetDashboardAggregationType( aggregationType ) );
            }

            return disabilities;
        }
    }

    public class SqlDialectBuilder
    {
        /// <summary>
        /// The defaults are double-quote identifiers, the "OFFSET" keyword with offset support off,
        /// ORDER BY expressions allowed and positional placeholders; the null sorting behavior and
        /// the offset-before-limit flag keep their type defaults.
        /// </summary>
        private ReportPlus.DataLayer.Engine.Util.SqlIdentifierDelimiterType _identifierDelimiter = ReportPlus.DataLayer.Engine.Util.SqlIdentifierDelimiterType.DoubleQuote;
        private bool _nullsFirstLast = false;
        private NullSortingBehavior _nullSortingBehavior;
        private bool _ansiSqlLimit = false;
        private bool _supportsOffset = false;
        private bool _collate = false;
        private string _offsetKeyword = "OFFSET";
        private bool _supportsOrderByExpressions = true;
        private string _dateTimeLiteralFormat = null;
        private Func<DateTime, string> _getDateTimeLiteralFunc = null;
        private Func<TimeSpan, string> _getTimeLiteralFunc = null;
        private Func<TimeSpan, object> _getTimeParameterValueFunc = null;
        private bool _prefersOrdinals = false;
        private readonly CPDictionary _functions = new CPDictionary();
        private readonly CPDictionary _aggregationFunctions = new CPDictionary();
        private bool _supportsCTE = false;
        private SqlParameterPlaceholderType _parameterPlaceholderType = SqlParameterPlaceholderType.Positional;
        private bool _offsetBeforeLimit;

        /// <summary>
        /// Maps nine standard aggregations in advance; the three count kinds all map to COUNT. A
        /// dialect changes one by calling MapAggregationFunction again with the same key, and
        /// passing null makes DeriveDisabilities report it as unsupported.
        /// </summary>
        public SqlDialectBuilder()
        {
            MapAggregationFunction( Functions.AGG_AVERAGE, "AVG" );
            MapAggregationFunction( Functions.AGG_COUNT, "COUNT" );
            MapAggregationFunction( Functions.AGG_COUNT_DISTINCT, "COUNT" );
            MapAggregationFunction( Functions.AGG_COUNT_NON_EMPTY, "COUNT" );
            MapAggregationFunction( Functions.AGG_MAX, "MAX" );
            MapAggregationFunction( Functions.AGG_MIN, "MIN" );
            MapAggregationFunction( Functions.AGG_SUM, "SUM" );
            MapAggregationFunction( Functions.AGG_STD_DEV, "STDDEV_SAMP" );
            MapAggregationFunction( Functions.AGG_VARIANCE, "VAR_SAMP" );
        }

        public SqlDialectBuilder SetIdentifierDelimiter( ReportPlus.DataLayer.Engine.Util.SqlIdentifierDelimiterType identifierDelimiter )
        {
            _identifierDelimiter = identifierDelimiter;

            return this;
        }

        public SqlDialectBuilder SetNullsFirstLast( bool nullsFirstLast )
        {
            _nullsFirstLast = nullsFirstLast;

            return this;
        }

        public SqlDialectBuilder SetNullSortingBehavior( NullSortingBehavior value )
        {
            _nullSortingBehavior = value;
            return this;
        }

        public SqlDialectBuilder SetAnsiSqlLimit( bool ansiSqlLimit )
        {
            _ansiSqlLimit = ansiSqlLimit;

            return this;
        }

        public SqlDialectBuilder SetSupportsOffset( bool supports )
        {
            _supportsOffset = supports;

            return this;
        }

        public SqlDialectBuilder SetCollate( bool collate )
        {
            _collate = collate;

            return this;
        }

        /// <summary>
        /// Setting a keyword also turns offset support on. A later SetSupportsOffset(false) turns
        /// it off again, so the order of the two calls matters.
        /// </summary>
        public SqlDialectBuilder SetOffsetKeyword( string offsetKeyword )
        {
            _offsetKeyword = offsetKeyword;
            _supportsOffset = true;

            return this;
        }

        public SqlDialectBuilder SetSupportsOrderByExpressions( bool supportsOrderByExpressions )
        {
            _supportsOrderByExpressions = supportsOrderByExpressions;

            return this;
        }

        public SqlDialectBuilder SetDateTimeLiteralFormat( string dateTimeLiteralFormat )
        {
            _dateTimeLiteralFormat = dateTimeLiteralFormat;

            return this;
        }

        public SqlDialectBuilder SetGetDateTimeLiteralFunc( Func<DateTime, string> func )
        {
            _getDateTimeLiteralFunc = func;
            return this;
        }

        public SqlDialectBuilder SetGetTimeLiteralFunc( Func<TimeSpan, string> getTimeLiteralFunc )
        {
            _getTimeLiteralFunc = getTimeLiteralFunc;
            return this;
        }

        public SqlDialectBuilder SetGetTimeParameterValueFunc( Func<TimeSpan, object> getTimeParameterValueFunc )
        {
            _getTimeParameterValueFunc = getTimeParameterValueFunc;
            return this;
        }

        public SqlDialectBuilder SetPrefersOrdinals( bool prefersOrdinals )
        {
            _prefersOrdinals = prefersOrdinals;

            return this;
        }

        /// <summary>
        /// Maps the function to its own name, for dialects where the SQL name is the same.
        /// </summary>
        public SqlDialectBuilder SupportsFunction( string name )
        {
            return SupportsFunction( name, name );
        }

        public SqlDialectBuilder SupportsFunction( string name, string customName )
        {
            _functions[ name ] = customName;

            return this;
        }

        /// <summary>
        /// Stores a generator instead of a name, so users of Functions must handle both kinds of
        /// value.
        /// </summary>
        public SqlDialectBuilder SupportsFunction( string name, ISqlExpressionGenerator function )
        {
            _functions[ name ] = function;

            return this;
        }

        /// <summary>
        /// Writes the same key that the constructor pre-mapped, so the last call made for a name is
        /// the one that counts.
        /// </summary>
        public SqlDialectBuilder MapAggregationFunction( string name, string customName )
        {
            _aggregationFunctions[ name ] = customName;

            return this;
        }

        public SqlDialectBuilder SetSupportsCTE( bool supports )
        {
            _supportsCTE = supports;

            return this;
        }

        public SqlDialectBuilder SetParameterPlaceholderType( SqlParameterPlaceholderType parameterPlaceholderType )
        {
            _parameterPlaceholderType = parameterPlaceholderType;

            return this;
        }

        public SqlDialectBuilder SetOffsetBeforeLimit( bool offsetBeforeLimit )
        {
            _offsetBeforeLimit = offsetBeforeLimit;
            return this;
        }

        /// <summary>
        /// Takes a snapshot of the current settings; the builder's two dictionaries are handed over
        /// as they are, not copied in this method.
        /// </summary>
        public SqlDialect Build()
        {
            return new SqlDialect( _identifierDelimiter, _nullsFirstLast, _nullSortingBehavior, _ansiSqlLimit, _supportsOffset,
                _collate, _offsetKeyword, _supportsOrderByExpressions, _dateTimeLiteralFormat, _getDateTimeLiteralFunc,
                _getTimeLiteralFunc, _getTimeParameterValueFunc, _prefersOrdinals, _functions, _aggregationFunctions,
                _supportsCTE, _parameterPlaceholderType, _offsetBeforeLimit );
        }
    }
}

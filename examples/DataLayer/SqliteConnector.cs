/*
 * Runs SQL against one SQLite file and answers the library's questions about its tables, columns
 * and type mapping. Every query goes through Run, which opens a new connection, binds the named
 * parameters, passes each row to a per-row callback and then calls the success block, or reports
 * the exception's message and skips it. The result callbacks run before Run returns its
 * TaskHandle. Dialect builds the SQL dialect used for generated queries, with switches for
 * collation and for a contains function turned into INSTR.
 */
using System;
using System.Collections.Generic;
using Infragistics;
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.ReportPlus.DataLayer;
using Infragistics.ReportPlus.DataLayer.Api;
using Infragistics.ReportPlus.DataLayer.Engine;
using Infragistics.Reveal.Core;
using Infragistics.Reveal.Core.Db;
using Infragistics.Reveal.Core.Query;
using Infragistics.Reveal.Core.Sql;
using Infragistics.Reveal.Sdk;
using Microsoft.Data.Sqlite;

namespace DataLayerExample
{
    // The caller's SQL connector: runs the library's SQL on a SQLite file and reads its tables and columns.
    public class SqliteConnector : ISqlQueryLoader, IDatabaseMetadataProvider, ISqlDataSourceDatabaseChecker
    {
        private readonly string connectionString;

        public SqliteConnector(string databaseFile)
        {
            // ReadWrite opens an existing file only, so a wrong path fails at open instead of
            // creating an empty database.
            connectionString = new SqliteConnectionStringBuilder { DataSource = databaseFile, Mode = SqliteOpenMode.ReadWrite }.ToString();
        }

        public static SqlDialect Dialect(bool collate, bool contains)
        {
            // SQLite has no built-in standard deviation or variance aggregate, so these two
            // functions get null mappings.
            SqlDialectBuilder builder = new SqlDialectBuilder()
                .SetCollate(collate)
                .SetParameterPlaceholderType(SqlParameterPlaceholderType.Named)
                .SupportsFunction(Functions.CONCATENATE, "CONCAT")
                .MapAggregationFunction(Functions.AGG_STD_DEV, null)
                .MapAggregationFunction(Functions.AGG_VARIANCE, null);
            // When contains is false, CONTAINS is never registered.
            return (contains ? builder.SupportsFunction(Functions.CONTAINS, new ContainsGenerator()) : builder).Build();
        }

        public TaskHandle RunDataQuery(IServiceLocator serviceLocator, BaseDataSource dataSource, BaseDataSourceItem dataSourceItem, string sql, CPDictionary parameters,
            List<Field> allFields, IDataLoader loader, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler)
        {
            return Run(sql, parameters, reader =>
            {
                object[] row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++)
                {
                    // NULL columns become null in the row rather than DBNull.Value.
                    row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                }
                loader.AddRow(row);
            }, () => handler(), errorHandler);
        }

        public TaskHandle GetTables(BaseDataSource dataSource, DataLayerObjectSuccessBlock handler, DataLayerErrorBlock errorHandler)
        {
            List<string> tables = new List<string>();
            // Sorted by name, so Categories precedes Products.
            return Run("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null, reader => tables.Add(reader.GetString(0)), () => handler(tables), errorHandler);
        }

        public TaskHandle GetColumns(BaseDataSource dataSource, string table, DataLayerSchemaSuccessBlock handler, DataLayerErrorBlock errorHandler)
        {
            List<TableSchemaColumn> columns = new List<TableSchemaColumn>();
            // The table name is bound as a parameter instead of being spliced into the SQL text.
            CPDictionary parameters = new CPDictionary { { "@table", table } };
            return Run("SELECT name, type FROM pragma_table_info(@table)", parameters,
                reader => columns.Add(new TableSchemaColumn(reader.GetString(0), TypeOf(reader.GetString(1).ToUpperInvariant()))), () => handler(columns), errorHandler);
        }

        /// <summary>
        /// Substring checks in a fixed order: "INTEGER" and "REAL" give Number, "DATETIME" gives
        /// DateTime, "BOOLEAN" gives Boolean, and anything else, "TEXT" or an empty type included,
        /// gives String.
        /// </summary>
        private static DashboardDataType TypeOf(string sqliteType)
        {
            if (sqliteType.Contains("INT") || sqliteType.Contains("REAL") || sqliteType.Contains("NUM"))
            {
                return DashboardDataType.Number;
            }
            if (sqliteType.Contains("DATE") || sqliteType.Contains("TIME"))
            {
                return DashboardDataType.DateTime;
            }
            return sqliteType.Contains("BOOL") ? DashboardDataType.Boolean : DashboardDataType.String;
        }

        /// <summary>
        /// Exceptions from opening, binding, reading or readRow go to errorHandler and done is
        /// skipped, though rows read before the failure have already reached readRow. done runs
        /// outside the try, so an exception thrown by the success block propagates to the caller.
        /// </summary>
        private TaskHandle Run(string sql, CPDictionary parameters, Action<SqliteDataReader> readRow, Action done, DataLayerErrorBlock errorHandler)
        {
            try
            {
                using (SqliteConnection connection = new SqliteConnection(connectionString))
                {
                    connection.Open();
                    SqliteCommand command = connection.CreateCommand();
                    command.CommandText = sql;
                    // A null parameter set is treated as empty.
                    foreach (KeyValuePair<string, object> parameter in parameters ?? new CPDictionary())
                    {
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                    }
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            readRow(reader);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                errorHandler(new ReportPlusError(e.Message));
                return new TaskHandle();
            }
            done();
            return new TaskHandle();
        }

        private class ContainsGenerator : ISqlExpressionGenerator
        {
            public string GenerateExpression(FunctionNode function, List<string> sqlArgs, List<ExpressionNode> args, Func<ExpressionNode, DashboardDataType> resolveType)
            {
                // INSTR returns the 1-based position of the second string in the first, or 0 when
                // it is absent, and it is case-sensitive; INSTR('Banana', 'a') is 2, so the test
                // is true.
                return "(INSTR(" + sqlArgs[0] + ", " + sqlArgs[1] + ") > 0)";
            }
        }
    }
}

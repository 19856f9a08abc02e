using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VMGold.Tests
{
    /// <summary>
    /// Seeds the SQL Server stand-in and reads back what a report sent to it.
    /// </summary>
    internal static class StandIn
    {
        public const string Database = "VMGold";

        /// <summary>A DataLib over a fresh, empty stand-in database, as a report page makes it.</summary>
        public static DataLib NewDataLib()
        {
            StandInServer.Reset();
            return new DataLib();
        }

        /// <summary>
        /// Seeds a table (a procedure's result set or a product table): columns "A,B,C",
        /// then the values row after row. A column's type is that of its first non-null value.
        /// </summary>
        public static DataTable Seed(string name, string columns, params object[] values)
        {
            string[] names = columns.Split(',');
            DataTable table = new DataTable(name);
            for (int i = 0; i < names.Length; i++)
            {
                object first = values.Where((v, n) => n % names.Length == i && v != null && v != DBNull.Value).FirstOrDefault();
                table.Columns.Add(names[i], first == null ? typeof(string) : first.GetType());
            }
            for (int row = 0; row < values.Length / names.Length; row++)
            {
                table.Rows.Add(values.Skip(row * names.Length).Take(names.Length).Select(v => v ?? DBNull.Value).ToArray());
            }
            StandInServer.Database(Database).Tables.Add(table);
            return table;
        }

        /// <summary>Report parameters from name, value pairs.</summary>
        public static ProcessParameters Params(params object[] nameValues)
        {
            ProcessParameters parameters = new ProcessParameters();
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                parameters.Add((string)nameValues[i], nameValues[i + 1]);
            }
            return parameters;
        }

        /// <summary>A selection of IDs as the report pages hand it in.</summary>
        public static DataView Ids(string column, params int[] ids)
        {
            DataTable table = new DataTable();
            table.Columns.Add(column, typeof(int));
            foreach (int id in ids) table.Rows.Add(id);
            return table.DefaultView;
        }

        /// <summary>The names of a report's tables, in order.</summary>
        public static string[] Names(DataSet data)
        {
            return data.Tables.Cast<DataTable>().Select(t => t.TableName).ToArray();
        }

        /// <summary>A column's values, row after row.</summary>
        public static object[] Column(DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(r => r[column]).ToArray();
        }

        public static StandInConnection Connection(DataLib dataLib)
        {
            return (StandInConnection)dataLib.GetConnection();
        }

        /// <summary>The commands that named this procedure, in order.</summary>
        public static List<RecordedCommand> Calls(DataLib dataLib, string procedure)
        {
            return Connection(dataLib).Commands
                .Where(c => c.CommandText.IndexOf(procedure, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        /// <summary>The IDFld values of a #temp table left on the connection.</summary>
        public static int[] TempIds(DataLib dataLib, string table)
        {
            return Connection(dataLib).TempTables.Tables[table].Rows.Cast<DataRow>()
                .Select(r => Convert.ToInt32(r["IDFld"])).ToArray();
        }
    }
}

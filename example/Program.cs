/*
 * Builds a one-column table holding customer IDs 101 and 102 and packs its view, with the other
 * report settings, into ProcessParameters. It then runs the portfolio summary's GetPortfolioData
 * call through a new DataLib and prints each returned table as a name-and-count line, a
 * column-name line and one line per row.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;

namespace VMGold.Example
{
    /// <summary>
    /// Runs the portfolio summary for two customers as a report page does, against the
    /// database named in App.config, and prints the tables it returns.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            DataTable customers = new DataTable();
            customers.Columns.Add("LookUpID", typeof(int));
            customers.Rows.Add(101);
            customers.Rows.Add(102);

            ProcessParameters parameters = new ProcessParameters();
            parameters.Add("callByMail", 0);
            // ProcessParameters matches names ignoring case, and a second Add of the same name
            // replaces the first.
            parameters.Add("TempCustomers", customers.DefaultView);
            parameters.Add("TempBranches", null);
            parameters.Add("TempSaleChannels", null);
            parameters.Add("TempDistributor", null);
            parameters.Add("NavUpTo", null);
            parameters.Add("IncludeSummary", true);

            // A new DataLib starts on the VMGSys connection string and keeps one open connection
            // per key, so #temp tables the report makes stay visible to its later queries.
            DataLib dataLib = new DataLib();
            DataSet report = new PortfolioSummaryMaster(dataLib).ProcessReportDataEx(parameters, "GetPortfolioData");

            foreach (DataTable table in report.Tables)
            {
                Console.WriteLine("== " + table.TableName + " (" + table.Rows.Count + " rows)");
                string[] names = new string[table.Columns.Count];
                for (int i = 0; i < names.Length; i++) names[i] = table.Columns[i].ColumnName;
                Console.WriteLine(string.Join(" | ", names));
                foreach (DataRow row in table.Rows)
                {
                    Console.WriteLine(string.Join(" | ", row.ItemArray));
                }
            }
        }
    }
}

/*
 * Builds session #temp tables on a caller's connection for the reports' later SQL.
 * CreateTempNAVTable drops and recreates a table of FUNDID, NAVDATE, NAV and PREVNAV, indexes it
 * on FundID and fills it with the funds traded in a date window, each with its last NAV on or
 * before a cut-off and the NAV of the date before that. The CreateTempNavUpToTable overloads fill
 * in its defaults, and CreateTempTableForProvisionalRedemption copies folio, fund and redemption
 * amount rows into another table. Customer and folio filters read #TempCustomers and #TempFolio,
 * which must already exist on the same connection, and CreateOleDBConnection switches the shared
 * DataLib to another connection string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.DataAccess;
using DBSettings = Bralerio.Shared.VMGold.DBSettings;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class DALCommon
    {
        /// <summary>
        /// Application database name put in front of every table and procedure; the table builders
        /// resolve it from DataLib.DBInUse when it is null or empty and keep it for later calls.
        /// </summary>
        private string appDBName;

        private DataLib dataLibrary = null;


        public DALCommon(DataLib dataLib)
        {
            try
            {
                dataLibrary = dataLib;
            }
            catch
            {
                throw;
            }
            finally
            {
            }
        }

        #region Properties
        /// <summary>
        /// Write-only: a caller can set the name up front so no DBInUse lookup is made; setting
        /// null or empty brings the lookup back on the next build.
        /// </summary>
        internal string AppDBName
        {
            set { this.appDBName = value; }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Group variant: isGroup true makes the customer filter compare G.GrouID with
        /// #TempCustomers whatever callByMail is, and only when groupView has rows.
        /// </summary>
        public void CreateTempNavUpToTable(IDbConnection conn, string newTableName, int callByMail,
            string navUpToDate, string tranDateUpTo, DataView groupView, bool isGroup)
        {
            try
            {
                CreateTempNAVTable(conn, newTableName, callByMail, navUpToDate, tranDateUpTo, "", "", groupView, null, isGroup);
            }
            catch
            {
                throw;
            }
            finally
            {
            }
        }

        /// <summary>
        /// The view's rows must have FoliID, FundID and RedeemAmount columns, or reading a row
        /// throws; they are copied one parameterised INSERT each.
        /// </summary>
        public void CreateTempTableForProvisionalRedemption(IDbConnection conn, string newTableName, DataView dvData)
        {
            string sql = "";
            string sqlInsert = "";
            string sqlData = "";
            string sqlColumns = "";

            int rowsAffected = 0;

            IDbCommand cmd = null;

            try
            {
                // Same lazy name lookup as the NAV builders, so whichever builder runs first fixes
                // the name for this instance.
                if (this.appDBName == null || this.appDBName == "")
                {
                    this.appDBName = DBSettings.AppDBName(dataLibrary.DBInUse);
                }

                cmd = dataLibrary.CreateCommand();
                cmd.CommandTimeout = 0;
                cmd.Connection = conn;
                cmd.CommandType = CommandType.Text;

                // Dropping first lets the same name be rebuilt on one connection, since CREATE
                // TABLE fails while a table of that name still exists.
                sql = "EXECUTE " + this.appDBName + "." + DBSettings.DBObjectOwner + ".spDropTempTable '#" +
                    newTableName + "'";

                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();

                sqlColumns = "CREATE TABLE #" + newTableName + "(" +
                    "  [FoliID] int," +
                    "  [FundID] int ," +
                    "  [RedeemAmount] numeric(18, 2)) ";

                cmd.CommandText = sqlColumns;
                cmd.ExecuteNonQuery();


                // ToTable copies the view as seen, so its RowFilter and Sort apply; an empty view
                // leaves the table empty.
                foreach (DataRow dr in dvData.ToTable().Rows)
                {
                    sql = "INSERT INTO #" + newTableName + "(FoliID,FundID,RedeemAmount) VALUES (@FoliID,@FundID,@RedeemAmount)";
                    cmd.CommandText = sql;
                    // Cleared per row so each INSERT binds exactly its three values.
                    cmd.Parameters.Clear();
                    DALCommonMI.AddParameter(cmd, "@FoliID", dr["FoliID"]);
                    DALCommonMI.AddParameter(cmd, "@FundID", dr["FundID"]);
                    DALCommonMI.AddParameter(cmd, "@RedeemAmount", dr["RedeemAmount"]);

                    rowsAffected = cmd.ExecuteNonQuery();
                }
            }
            catch
            {
                throw;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Customer variant: isGroup false, so the customer filter uses G.GrouID when callByMail is
        /// 1 and F.MembID otherwise.
        /// </summary>
        public void CreateTempNavUpToTable(IDbConnection conn, string newTableName, int callByMail,
            string navUpToDate, string tranDateUpTo, DataView customerView)
        {
            try
            {
                CreateTempNAVTable(conn, newTableName, callByMail, navUpToDate, tranDateUpTo, "", "", customerView, null, false);
            }
            catch
            {
                throw;
            }
            finally
            {
            }
        }

        /// <summary>
        /// No filters and no cut-off: the empty tranDateUpTo becomes today, so funds with any
        /// transaction up to now and a NAV by navUpToDate get rows.
        /// </summary>
        public void CreateTempNavUpToTable(IDbConnection conn, string newTableName, int callByMail,
            string navUpToDate)
        {
            try
            {
                CreateTempNAVTable(conn, newTableName, callByMail, navUpToDate, "", "", "", null, null, false);
            }
            catch
            {
                throw;
            }
            finally
            {
            }
        }


        /// <summary>
        /// Hands latestNAVDate to the eleven-argument builder, which picks the NAV source table
        /// from it.
        /// </summary>
        public void CreateTempNavUpToTable(IDbConnection conn, string newTableName, int callByMail,
            string navUpToDate, string tranDateUpTo, DataView customerView, string latestNAVDate)
        {
            try
            {
                CreateTempNAVTable(conn, newTableName, callByMail, navUpToDate, tranDateUpTo, "", "", customerView, null, false, latestNAVDate);
            }
            catch
            {
                throw;
            }
            finally
            {
            }
        }


        /// <summary>
        /// Folio variant: fromDate and toDate bound the transactions instead of a cut-off, and the
        /// folio filter reads #TempFolio when folioView has rows; no customer filter applies.
        /// </summary>
        public void CreateTempNavUpToTable(IDbConnection conn, string newTableName, int callByMail,
            string navUpToDate, string fromDate, string toDate, DataView folioView)
        {
            try
            {
                CreateTempNAVTable(conn, newTableName, callByMail,
                    navUpToDate, "", fromDate, toDate, null, folioView, false);
            }
            catch
            {
                throw;
            }
            finally
            {
            }
        }

        /// <summary>
        /// A null tranDateUpTo, fromDate or toDate throws on Trim, so callers pass empty strings
        /// for parts they do not use. Drop, create, index and insert run on one command bound to
        /// conn in that order, since each step needs the table left by the one before.
        /// </summary>
        public void CreateTempNAVTable(IDbConnection conn, string newTableName, int callByMail,
            string navUpToDate, string tranDateUpTo, string fromDate, string toDate,
            DataView customerView, DataView foliView, bool isGroup)
        {
            string sql = "";
            string sql1 = "";
            string sql2 = "";
            string sqlInsert = "";
            string sqlData = "";
            string sqlColumns = "";

            int rowsAffected = 0;

            IDbCommand cmd = null;

            try
            {
                if (this.appDBName == null || this.appDBName == "")
                {
                    this.appDBName = DBSettings.AppDBName(dataLibrary.DBInUse);
                }

                cmd = dataLibrary.CreateCommand();
                cmd.CommandTimeout = 0;
                cmd.Connection = conn;
                cmd.CommandType = CommandType.Text;

                // navUpToDate is parsed with the current culture and rewritten as
                // day/month-name/year text, which goes into the SQL as a quoted literal rather
                // than a parameter.
                navUpToDate = Convert.ToDateTime(navUpToDate).ToString("dd/MMM/yyyy");

                // An empty cut-off means today, in DateLibrary's invariant day-month-year text.
                if (tranDateUpTo.Trim().Length == 0)
                {
                    tranDateUpTo = Bralerio.Shared.DateLibrary.ConvertDateToInternational(System.DateTime.Now);
                }

                sql = "EXECUTE " + this.appDBName + "." + DBSettings.DBObjectOwner + ".spDropTempTable '#" +
                    newTableName + "'";

                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();

                // Same shape in both builders, so readers of the table do not depend on which NAV
                // source filled it.
                sqlColumns = "CREATE TABLE #" + newTableName + "(" +
                    "  [FUNDID] [int] NOT NULL ," +
                    "  [NAVDATE] [smalldatetime] NOT NULL ," +
                    "  [NAV] [numeric](18, 4) NULL ," +
                    "  [PREVNAV] [numeric](18, 4) Null) "
                    ;

                cmd.CommandText = sqlColumns;
                cmd.ExecuteNonQuery();



                // An index name only has to be unique within its table, so every temp table built
                // here can reuse it.
                sqlInsert = " CREATE  INDEX [IX_TempNavUpTo] ON #" + newTableName + "( [FundID]) ON [PRIMARY]";

                cmd.CommandText = sqlInsert;
                cmd.ExecuteNonQuery();


                // A is the NAV table; only funds found by subquery X, those traded in the window
                // under the filters below, keep rows.
                sqlData = " INSERT INTO #" + newTableName + " " +
                    "SELECT A.FUNDID ," +
                    "A.NAVDATE,A.NAV,C.NAV as PREVNAV " +
                    "FROM " + this.appDBName + "." + DBSettings.DBObjectOwner + ".UMNAV A ";

                // X joins each transaction to its folio and the folio's member in UCGrouDeta, so
                // transactions whose member has no UCGrouDeta row are left out; DISTINCT gives one
                // FundID per fund.
                sqlData += " INNER JOIN " +
                    " (SELECT DISTINCT T.FundID FROM " +
                    this.appDBName + "." + DBSettings.DBObjectOwner + ".UMTransaction T " +
                    " INNER JOIN " + this.appDBName + "." + DBSettings.DBObjectOwner + ".UMFolio F ON T.FoliID = F.FoliID " +
                    " INNER JOIN " + this.appDBName + "." + DBSettings.DBObjectOwner + ".UCGrouDeta G ON " +
                    " G.MembID = F.MembID ";

                // Both window ends empty means a cut-off on TranDate; otherwise BETWEEN applies,
                // inclusive at both ends. The parameters are added here, so they are on cmd when
                // the final INSERT runs.
                if (fromDate.Trim().Length == 0 && toDate.Trim().Length == 0)
                {
                    sqlData += " WHERE T.TranDate <= @tranDateUpTo";
                    DALCommonMI.AddParameter(cmd, "@tranDateUpTo", tranDateUpTo);
                }
                else
                {
                    sqlData += " WHERE T.TranDate Between @fromDate AND @toDate";
                    DALCommonMI.AddParameter(cmd, "@fromDate", fromDate);
                    DALCommonMI.AddParameter(cmd, "@toDate", toDate);
                }

                // A null or empty view means no customer filter at all, not zero customers.
                // Example: callByMail 0 and isGroup false compare F.MembID with
                // #TempCustomers.IDFld.
                if (customerView != null && customerView.Count > 0)
                {
                    if (isGroup)
                    {
                        sqlData += " AND  G.GrouID IN ( SELECT IDFld FROM #TempCustomers) ";
                    }
                    else
                    {
                        sqlData += " AND " + (callByMail == 1 ? " G.GrouID " : " F.MembID ") +
                            " IN ( SELECT IDFld FROM #TempCustomers) ";
                    }
                }

                // Same rule for folios: with rows, only transactions of folios listed in
                // #TempFolio count.
                if (foliView != null && foliView.Count > 0)
                {
                    sqlData += " AND T.FoliID IN ( SELECT IDFld FROM #TempFolio) ";
                }

                sqlData += " )X ON A.FundID = X.FundID";

                // B picks each fund's latest NAVDATE on or before navUpToDate, and joining A on it
                // keeps the NAV row of that date; funds with no such date get no row. C, left
                // joined, finds the fund's latest date strictly before that one and supplies its
                // NAV as PREVNAV, null if none. Example: NAVs on days 1, 2 and 5 with the cut-off
                // on day 4 give NAVDATE day 2 and PREVNAV the day 1 NAV.
                sqlData += " INNER JOIN " +
                    "(	SELECT FundId, MAX(NAVDATE) AS NAVDATE " +
                    "FROM " + this.appDBName + "." + DBSettings.DBObjectOwner + ".UMNAV " +
                    "WHERE NAVDATE <= '" + navUpToDate + "'" +
                    "	GROUP BY FundId) AS B ON A.FUNDID = B.FundId " +
                    "AND A.NAVDATE = B.NAVDATE " +
                    "LEFT JOIN" +
                    "(" +
                    "	SELECT A.FundID,A.NAVDATE,A.NAV " +
                    "FROM " + this.appDBName + "." + DBSettings.DBObjectOwner + ".UMNAV A" +
                    "	INNER JOIN" +
                    "	(" +
                    "		SELECT MAX(A.NAVDATE) AS NAVDATE ,a.FundID AS FundID " +
                    " FROM " + this.appDBName + "." + DBSettings.DBObjectOwner + ".UMNAV A" +
                    "		INNER JOIN (" +
                    "		SELECT FundId, MAX(NAVDATE) AS NAVDATE " +
                    "FROM " + this.appDBName + "." + DBSettings.DBObjectOwner + ".UMNAV " +
                    "		WHERE NAVDATE <= '" + navUpToDate + "' " +
                    "		GROUP BY FundId" +
                    "		) AS B ON A.FUNDID = B.FundId AND A.NAVDATE < B.NAVDATE" +
                    "		GROUP BY A.FundID" +
                    "	) AS AA ON A.FUNDID = AA.FundId AND A.NAVDATE= AA.NAVDATE) AS C ON A.FUNDID = C.FundId ";

                cmd.CommandText = sqlData;

                rowsAffected = cmd.ExecuteNonQuery();
            }
            catch (SqlException)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Same steps and table as the ten-argument builder, except that the NAV table and its date
        /// and NAV columns are chosen from latestNAVDate.
        /// </summary>
        public void CreateTempNAVTable(IDbConnection conn, string newTableName, int callByMail,
            string navUpToDate, string tranDateUpTo, string fromDate, string toDate,
            DataView customerView, DataView foliView, bool isGroup, string latestNAVDate)
        {
            string sql = "";
            string sql1 = "";
            string sql2 = "";
            string sqlInsert = "";
            string sqlData = "";
            string sqlColumns = "";
            string navTable = "";
            string navDate = "";
            string nav = "";

            int rowsAffected = 0;

            IDbCommand cmd = null;

            try
            {
                if (this.appDBName == null || this.appDBName == "")
                {
                    this.appDBName = DBSettings.AppDBName(dataLibrary.DBInUse);
                }

                cmd = dataLibrary.CreateCommand();
                cmd.CommandTimeout = 0;
                cmd.Connection = conn;
                cmd.CommandType = CommandType.Text;

                // Both strings must parse, or Convert.ToDateTime throws before any SQL runs.
                // Different instants read UMNAV with NAVDate and NAV; equal ones read UMFundRetu
                // with CurrNAVDate and CurrNAV, e.g. navUpToDate equal to latestNAVDate takes the
                // current NAV columns.
                if (Convert.ToDateTime(navUpToDate)
                    != Convert.ToDateTime(latestNAVDate))
                {
                    navTable = " UMNAV ";
                    navDate = "NAVDate";
                    nav = "NAV";
                }
                else
                {
                    navTable = " UMFundRetu ";
                    navDate = "CurrNAVDate";
                    nav = "CurrNAV";
                }

                navUpToDate = Convert.ToDateTime(navUpToDate).ToString("dd/MMM/yyyy");

                if (tranDateUpTo.Trim().Length == 0)
                {
                    tranDateUpTo = Bralerio.Shared.DateLibrary.ConvertDateToInternational(System.DateTime.Now);
                }

                sql = "EXECUTE " + this.appDBName + "." + DBSettings.DBObjectOwner + ".spDropTempTable '#" +
                    newTableName + "'";

                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();

                sqlColumns = "CREATE TABLE #" + newTableName + "(" +
                    "  [FUNDID] [int] NOT NULL ," +
                    "  [NAVDATE] [smalldatetime] NOT NULL ," +
                    "  [NAV] [numeric](18, 4) NULL ," +
                    "  [PREVNAV] [numeric](18, 4) Null) "
                    ;

                cmd.CommandText = sqlColumns;
                cmd.ExecuteNonQuery();



                sqlInsert = " CREATE  INDEX [IX_TempNavUpTo] ON #" + newTableName + "( [FundID]) ON [PRIMARY]";

                cmd.CommandText = sqlInsert;
                cmd.ExecuteNonQuery();


                // Aliases map the chosen columns back to NAVDATE and NAV, so the temp table's
                // columns stay the same for either source.
                sqlData = " INSERT INTO #" + newTableName + " " +
                    "SELECT A.FUNDID ," +
                    "A." + navDate + " As NAVDATE,A." + nav + " As NAV,C." + nav + " as PREVNAV " +
                    "FROM " + this.appDBName + "." + DBSettings.DBObjectOwner + "." + navTable + " A ";

                sqlData += " INNER JOIN " +
                    " (SELECT DISTINCT T.FundID FROM " +
                    this.appDBName + "." + DBSettings.DBObjectOwner + ".UMTransaction T " +
                    " INNER JOIN " + this.appDBName + "." + DBSettings.DBObjectOwner + ".UMFolio F ON T.FoliID = F.FoliID " +
                    " INNER JOIN " + this.appDBName + "." + DBSettings.DBObjectOwner + ".UCGrouDeta G ON " +
                    " G.MembID = F.MembID ";

                if (fromDate.Trim().Length == 0 && toDate.Trim().Length == 0)
                {
                    sqlData += " WHERE T.TranDate <= @tranDateUpTo";
                    DALCommonMI.AddParameter(cmd, "@tranDateUpTo", tranDateUpTo);
                }
                else
                {
                    sqlData += " WHERE T.TranDate Between @fromDate AND @toDate";
                    DALCommonMI.AddParameter(cmd, "@fromDate", fromDate);
                    DALCommonMI.AddParameter(cmd, "@toDate", toDate);
                }

                if (customerView != null && customerView.Count > 0)
                {
                    if (isGroup)
                    {
                        sqlData += " AND  G.GrouID IN ( SELECT IDFld FROM #TempCustomers) ";
                    }
                    else
                    {
                        sqlData += " AND " + (callByMail == 1 ? " G.GrouID " : " F.MembID ") +
                            " IN ( SELECT IDFld FROM #TempCustomers) ";
                    }
                }

                if (foliView != null && foliView.Count > 0)
                {
                    sqlData += " AND T.FoliID IN ( SELECT IDFld FROM #TempFolio) ";
                }

                sqlData += " )X ON A.FundID = X.FundID";

                // Same latest-and-previous logic as the ten-argument builder, with navDate and nav
                // in place of the column names and navTable in place of UMNAV.
                sqlData += " INNER JOIN " +
                    "(	SELECT FundId, MAX(" + navDate + ") AS NAVDATE " +
                    "FROM " + this.appDBName + "." + DBSettings.DBObjectOwner + "." + navTable +
                    " WHERE " + navDate + " <= '" + navUpToDate + "'" +
                    "	GROUP BY FundId) AS B ON A.FUNDID = B.FundId " +
                    "AND A." + navDate + " = B.NAVDATE " +
                    "LEFT JOIN" +
                    "(" +
                    "	SELECT A.FundID,A." + navDate + ",A." + nav + " " +
                    "FROM " + this.appDBName + "." + DBSettings.DBObjectOwner + "." + navTable + " A" +
                    "	INNER JOIN" +
                    "	(" +
                    "		SELECT MAX(A." + navDate + ") AS NAVDATE ,a.FundID AS FundID " +
                    " FROM " + this.appDBName + "." + DBSettings.DBObjectOwner + "." + navTable + " A" +
                    "		INNER JOIN (" +
                    "		SELECT FundId, MAX(" + navDate + ") AS NAVDATE " +
                    "FROM " + this.appDBName + "." + DBSettings.DBObjectOwner + "." + navTable +
                    "		WHERE " + navDate + " <= '" + navUpToDate + "' " +
                    "		GROUP BY FundId" +
                    "		) AS B ON A.FUNDID = B.FundId AND A." + navDate + " < B.NAVDATE" +
                    "		GROUP BY A.FundID" +
                    "	) AS AA ON A.FUNDID = AA.FundId AND A." + navDate + "= AA.NAVDATE) AS C ON A.FUNDID = C.FundId ";

                cmd.CommandText = sqlData;

                rowsAffected = cmd.ExecuteNonQuery();
            }
            catch (SqlException)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
            }
        }

        /// <summary>
        /// With no connection given, switches the shared DataLib to the VMGSys_OleDB entry and
        /// returns that entry's connection, opened and cached by DataLib. With one given, returns
        /// it unchanged but still switches the key. The switch stays on the DataLib, so its later
        /// calls without a connection, including DBInUse and CreateCommand, use the VMGSys_OleDB
        /// entry.
        /// </summary>
        public IDbConnection CreateOleDBConnection(IDbConnection gConnection)
        {
            IDbConnection conn = null;

            try
            {
                if (gConnection == null)
                {
                    dataLibrary.DataSourceKey = "VMGSys_OleDB";
                    conn = dataLibrary.GetConnection();
                }
                else
                {
                    conn = gConnection;
                    dataLibrary.DataSourceKey = "VMGSys_OleDB";
                }

                return conn;
            }
            catch (SqlException)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
            }
        }
        #endregion
    }
}

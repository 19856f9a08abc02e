using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    internal class DALCommonMI
    {
        #region Private Data Members

        private string appDBName;
        private DataLib dataLib = null;
       
        #endregion Private Data Members

        #region Constructor
        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="dataLibrary"></param>
        public DALCommonMI(DataLib dataLibrary)
        {
            dataLib = dataLibrary;
        }

        #endregion Constructor


        #region Internal Properties

        /// <summary>
        /// AppDBName property containing queried DB name.
        /// </summary>
        internal string AppDBName
        {
            set { appDBName = value; }
        }
        #endregion Internal Properties

        #region Public Methods

        
        /// <summary>
        /// This method creates and populates temporary NAV up to table on the passed connection.
        /// If the date passed is a non working day, this api automatically  gets the NAV for the last working day before that date.
        /// </summary>
        /// <param name="conn">Connection to the database on which the view is created.</param>
        /// <param name="newTableName">Name of temporary NavUpToDate table to create.</param>
        /// <param name="callByMail">0: Folio Wise Selection, 1: Group Wise Selection, -1: All Folios Selection</param>
        /// <param name="navUpToDate">NAV Up To Date passed as string and is inserted into the temporary table in the specified formt.</param>
        /// <param name="groupView">Group Id View to query data with.</param>
        /// <param name="tranDateUpTo">The Transaction Data Upto date.</param>
        internal void CreateTempNavUpToTable(IDbConnection conn, string newTableName, int callByMail, string navUpToDate, string tranDateUpTo,
            DataView groupView, bool isGroup)
        {
            try
            {
                CreateTempNAVTable(conn, newTableName, callByMail, navUpToDate, tranDateUpTo, "", "", groupView, null, isGroup);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This method creates and populates temporary NAV up to table on the passed connection.
        /// If the date passed is a non working day, this api automatically  gets the NAV for the last working day before that date.
        /// </summary>
        /// <param name="conn">Connection to the database on which the view is created.</param>
        /// <param name="newTableName">Name of temporary NavUpToDate table to create.</param>
        /// <param name="callByMail">0: Folio Wise Selection, 1: Group Wise Selection, -1: All Folios Selection</param>
        /// <param name="navUpToDate">NAV Up To Date passed as string and is inserted into the temporary table in the specified formt.</param>
        /// <param name="customerView">Customer Id View to query data with.</param>
        internal void CreateTempNavUpToTable(IDbConnection conn, string newTableName, int callByMail, string navUpToDate, string tranDateUpTo, DataView customerView)
        {
            try
            {
                CreateTempNAVTable(conn, newTableName, callByMail, navUpToDate, tranDateUpTo, "", "", customerView, null, false);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This method creates and populates temporary NAV up to table on the passed connection.
        /// If the date passed is a non working day, this api automatically  gets the NAV for the last working day before that date.
        /// </summary>
        /// <param name="conn">Connection to the database on which the view is created.</param>
        /// <param name="newTableName">Name of temporary NavUpToDate table to create.</param>
        /// <param name="callByMail">0: Folio Wise Selection, 1: Group Wise Selection, -1: All Folios Selection</param>
        /// <param name="navUpToDate">NAV Up To Date passed as string and is inserted into the temporary table in the specified formt.</param>
        internal void CreateTempNavUpToTable(IDbConnection conn, string newTableName, int callByMail, string navUpToDate)
        {
            try
            {
                CreateTempNAVTable(conn, newTableName, callByMail, navUpToDate, "", "", "", null, null, false);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// This method creates and populates temporary NAV up to table on the passed connection.
        /// If the date passed is a non working day, this api automatically  gets the NAV for the last working day before that date.
        /// </summary>
        /// <param name="conn">Connection to the database on which the view is created.</param>
        /// <param name="newTableName">Name of temporary NavUpToDate table to create.</param>
        /// <param name="callByMail">0: Folio Wise Selection, 1: Group Wise Selection, -1: All Folios Selection</param>
        /// <param name="navUpToDate">NAV Up To Date passed as string and is inserted into the temporary table in the specified formt.</param>
        /// <param name="folioView">Folio Id View to query data with.</param>
        internal void CreateTempNavUpToTable(IDbConnection conn, string newTableName, int callByMail, string navUpToDate,
            string fromDate, string toDate, DataView folioView)
        {
            try
            {
                CreateTempNAVTable(conn, newTableName, callByMail, navUpToDate, "", fromDate, toDate, null, folioView, false);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the passed connection, or a new one when none is passed, and switches the data source to OleDB.
        /// </summary>
        /// <param name="gConnection">Existing connection, or null.</param>
        internal IDbConnection CreateOleDBConnection(IDbConnection gConnection)
        {
            IDbConnection connection = null;

            try
            {
                if (gConnection == null)
                {
                    dataLib.DataSourceKey = "VMGSys_OleDB";
                    connection = dataLib.GetConnection();
                }
                else
                {
                    connection = gConnection;
                    dataLib.DataSourceKey = "VMGSys_OleDB";
                }

                return connection;
            }
            catch (SqlException)
            {
                throw;
            }
            catch (OleDbException)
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

        #endregion Public Methods

        #region Private Methods

        private void CreateTempNAVTable(IDbConnection conn, string newTableName, int callByMail, string navUpToDate, string tranDateUpTo,
            string fromDate, string toDate, DataView customerView, DataView foliView, bool isGroup)
        {
            string deleteInsert = "";
            string createNAVUptoDate = "";
            string createIndex = "";
            string createTable = "";
            int rowsAffected = 0;

            IDbCommand cmd = null;

            try
            {
                if (appDBName == null || appDBName == "") appDBName = DBSettings.AppDBName(dataLib.DBInUse);

                cmd = dataLib.CreateCommand();
                cmd.CommandTimeout = 0;
                cmd.Connection = conn;
                cmd.CommandType = CommandType.Text;

                navUpToDate = Convert.ToDateTime(navUpToDate).ToString("dd/MMM/yyyy");

                if (tranDateUpTo.Trim().Length == 0)
                {
                    tranDateUpTo = DateLibrary.ConvertDateToInternational(System.DateTime.Now);
                }

                deleteInsert = "EXECUTE " + appDBName + "." + DBSettings.DBObjectOwner + ".spDropTempTable '#" + newTableName + "'";

                cmd.CommandText = deleteInsert;
                cmd.ExecuteNonQuery();

                createTable = "CREATE TABLE #" + newTableName + "(" +
                            "  [FUNDID] [int] NOT NULL ," +
                            "  [NAVDATE] [smalldatetime] NOT NULL ," +
                            "  [NAV] [numeric](18, 4) NULL) ";

                cmd.CommandText = createTable;
                cmd.ExecuteNonQuery();

                createIndex = " CREATE  INDEX [IX_TempNavUpTo] ON #" + newTableName + "(" +
                                    " [FundID]) ON [PRIMARY]";

                cmd.CommandText = createIndex;
                cmd.ExecuteNonQuery();

                createNAVUptoDate = " INSERT INTO #" + newTableName +
                    " SELECT A.FUNDID, A.NAVDATE, A.NAV " +
                    " FROM " + appDBName + "." + DBSettings.DBObjectOwner + ".UMNAV AS A " +
                    " INNER JOIN " +
                    "  (SELECT FundId, MAX(NAVDATE) AS NAVDATE " +
                    "  FROM " + appDBName + "." + DBSettings.DBObjectOwner + ".UMNAV " +
                    " WHERE NAVDATE <= '" + navUpToDate + "' GROUP BY FundId " +
                    " ) AS B " +
                    "  ON A.FUNDID = B.FundId AND A.NAVDATE = B.NAVDATE ";
                createNAVUptoDate = createNAVUptoDate + " INNER JOIN (SELECT DISTINCT T.FundID FROM " + appDBName +
                                    "." + DBSettings.DBObjectOwner + ".UMTransaction T " +
                                    " INNER JOIN " + appDBName + "." + DBSettings.DBObjectOwner + ".UMFolio F ON T.FoliID = F.FoliID " +
                                      " INNER JOIN " + appDBName + "." + DBSettings.DBObjectOwner + ".UCGrouDeta G ON " +
                                     " G.MembID = F.MembID ";

                if (fromDate.Trim().Length == 0 && toDate.Trim().Length == 0)
                {
                    createNAVUptoDate = createNAVUptoDate + " WHERE T.TranDate < @tranDateUpTo";
                    AddParameter(cmd, "@tranDateUpTo", tranDateUpTo);
                }
                else
                {
                    createNAVUptoDate = createNAVUptoDate + " WHERE T.TranDate Between @fromDate AND @toDate";
                    AddParameter(cmd, "@fromDate", fromDate);
                    AddParameter(cmd, "@toDate", toDate);
                }

                if (customerView != null && customerView.Count > 0)
                {
                    if (isGroup)
                    {
                        createNAVUptoDate += " AND  G.GrouID IN"+
                             " ( SELECT IDFld FROM #TempCustomers) ";
                    }
                    else
                    {
                        createNAVUptoDate = createNAVUptoDate + " AND " + ((callByMail == 1) ? " G.GrouID " : " F.MembID ") + " IN" +
                        " ( SELECT IDFld FROM #TempCustomers) ";
                    }
                }

                if (foliView != null && foliView.Count > 0) createNAVUptoDate += " AND T.FoliID IN " + "( SELECT IDFld FROM #TempFolio) ";

                createNAVUptoDate += " )X ON A.FundID = X.FundID";

                cmd.CommandText = createNAVUptoDate;
                rowsAffected = cmd.ExecuteNonQuery();


            }
            catch (SqlException)
            {
                throw;
            }
            catch (OleDbException)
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

        internal static void AddParameter(IDbCommand cmd, string name, object value)
        {
            IDbDataParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            cmd.Parameters.Add(parameter);
        }



        #endregion Private Methods

    }
}

/*
 * Runs one stored procedure for a group and returns its result sets as a DataSet.
 * LIDigitalHandbook is the public entry point for the IProcessReportData contract. It keeps the
 * DataLib it was built with and, on each call, passes it to a new LIDigitalHandbookData. That
 * helper reads GrouID, opens a connection, builds an EXECUTE statement for spLIDigitalHandbook,
 * runs it, and then closes the connection.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class LIDigitalHandbook:IProcessReportData
    {
        /// <summary>
        /// Replaced with a fresh helper on every ProcessReportData call, so it only ever holds the
        /// helper from the most recent call.
        /// </summary>
        private LIDigitalHandbookData LIDigitalHandbookData;

        Shared.DataAccess.DataLib datalib=null;
        public LIDigitalHandbook(DataLib dataLib)
        {
            datalib = dataLib;
        }
               
        # region IProcessReportData Members

        /// <summary>
        /// Application exceptions from the helper are rethrown, SystemExceptions are wrapped with
        /// this method's name, and any other exception type passes through unchanged.
        /// </summary>
        public DataSet  ProcessReportData(ProcessParameters processParameters)
        {
            try
            {
                LIDigitalHandbookData = new LIDigitalHandbookData(datalib);
                return LIDigitalHandbookData.ProcessReportData(processParameters);
            }
            catch (Bralerio.AppServices.Exception.Exception e)
            {
                throw e;
            }
            catch (System.SystemException S)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.LIDigitalHandbook.ProcessReportData() " + S.Message, S);
            }
        }

        #endregion
    }

    /// <summary>
    /// Does the database work for LIDigitalHandbook, using the DataLib handed over by its
    /// constructor.
    /// </summary>
    internal class LIDigitalHandbookData
    {
        Shared.DataAccess.DataLib datalib = null;
        internal LIDigitalHandbookData(Bralerio.Shared.DataAccess.DataLib dataLibrary)
        {
            datalib = dataLibrary;
        }
        #region IProcessReportData Members

        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet S = new DataSet();

            int grouID = 0;
            string SQLString = "";
            IDbConnection cnn = null;
            try
            {
                cnn =  datalib.GetConnection();
                // A GrouID value that Convert.ToInt32 cannot convert raises FormatException or
                // OverflowException, which the SystemException handler below wraps.
                grouID = Convert.ToInt32(processParameters.Item("GrouID").Value);
                // Because grouID is an int, only digits enter the statement; for example, GrouID
                // "42" gives "EXECUTE <db>.<owner>.spLIDigitalHandbook 42".
                SQLString = "EXECUTE " + DBSettings.AppDBName(datalib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spLIDigitalHandbook " + grouID.ToString();
                S = datalib.ExecuteDataset(cnn, CommandType.Text, SQLString);
            }
            catch (System.Data.SqlClient.SqlException S1)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.LIDigitalHandbookData.ProcessReportData() " + S1.Message, S1);
            }
            catch (System.SystemException S2)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.LIDigitalHandbookData.ProcessReportData() " + S2.Message, S2);
            }
            finally
            {
                // Runs after both success and failure, so the connection taken above is closed
                // either way.
                cnn.Close();
                SQLString = null;
            }
            return S;
        }
        #endregion
    }
}

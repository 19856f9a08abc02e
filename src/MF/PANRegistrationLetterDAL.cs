/*
 * Loads PAN registration letter data. The TempFolio view is copied into a TempFoliTbl temp table
 * keyed on FoliID. Then spREPANRegiLettGet runs with no arguments on the same connection, and its
 * rows return as table REPANRegiTbl inside data set REPANRegiData.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Summary description for PANRegistrationLetterDAL.
    /// </summary>
    internal class PANRegistrationLetterDAL
    {
        #region variable declaration section
        private DataLib dataLibrary = null;

        internal PANRegistrationLetterDAL(DataLib datalib)
        {
            try
            {
                dataLibrary = datalib;
            }
            catch
            {
                throw;
            }
        }
        #endregion

        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet Ds = null;
            DataTable dt = null;
            DataView dv = null;
            string SpName, Temptablename = "";
            IDbConnection connCust = null;
            CommonLib objCommon = null;

            try
            {
                objCommon = new CommonLib(dataLibrary);
                connCust = dataLibrary.GetConnection();
                //To Create TempTable 
                dv = (DataView)processParameters.Item("TempFolio").Value;
                // Unlike the TempCustomers handling in LongTerm and MailingLabel, an empty or null
                // view here neither creates nor drops TempFoliTbl.
                if (dv != null && dv.Count != 0)
                {
                    Temptablename = objCommon.CreateTempTable(connCust, "TempFoliTbl", dv, "FoliID");
                }

                //To Execute Procedure
                SpName = "Execute " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREPANRegiLettGet";
                dt = dataLibrary.GetDataTable(connCust, SpName, "REPANRegiTbl");
                Ds = new DataSet("REPANRegiData");
                // GetDataTable already receives this name, and the table is named again before
                // being added to the new named data set.
                dt.TableName = "REPANRegiTbl";
                Ds.Tables.Add(dt);
                return Ds;
            }
            catch (System.Data.SqlClient.SqlException)
            {
                // Each catch rethrows the original exception unchanged, and the finally only
                // clears the CommonLib reference.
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
                objCommon = null;
            }
        }
    }
}

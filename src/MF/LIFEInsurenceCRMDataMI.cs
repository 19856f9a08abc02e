/*
 * Runs a paged search through spLifeInsuCRM and returns the matching rows as a single table.
 * ProcessReportData reads four parameters: SearchBy, SearchContext, PageSize and PageNumber. It
 * builds an EXECUTE statement from them and fetches the result as a table named CRMData. That
 * table is placed in a DataSet named RECRMDataSet. Any SqlException or SystemException is wrapped
 * in the application exception type with this method's name in the message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    class LifeInsurenceCRMDataMI
    {
        CommonLib commonLibSQLDAL;
        Shared.DataAccess.DataLib datalib = null;
        internal LifeInsurenceCRMDataMI()
        { }
        internal LifeInsurenceCRMDataMI(Shared.DataAccess.DataLib dataLibrary)
        {
            datalib = dataLibrary;
        }
        /// <summary>
        /// The caller receives the DataSet only when the query succeeds; every caught failure is
        /// rethrown as the application exception.
        /// </summary>
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet dsCRMData; //main dataset           
            DataTable dtCRMdetails = null;           
            
            int By = 0;
           string searchCont = string.Empty;
            int pageNum = 0, pageSize = 0;      
            string SQLString = "";

            IDbConnection cnn = null;
            try
            {
                cnn =  datalib.GetConnection();
                commonLibSQLDAL = new CommonLib(datalib);
                By = Convert.ToInt32(processParameters.Item("SearchBy").Value);
                searchCont = Convert.ToString(processParameters.Item("SearchContext").Value);
                pageSize = Convert.ToInt32(processParameters.Item("PageSize").Value);
                pageNum = Convert.ToInt32(processParameters.Item("PageNumber").Value);
                // SearchContext is the only text argument, and its single quotes are doubled so
                // the value stays inside its T-SQL literal; for example, SearchBy 2, "ab'c",
                // PageSize 20, PageNumber 3 gives "spLifeInsuCRM 2,'ab''c',20,3".
                SQLString = "EXECUTE " + Shared.VMGold.DBSettings.AppDBName(datalib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spLifeInsuCRM "
                + By.ToString() + ",'" + searchCont.Replace("'", "''") + "'," + pageSize.ToString() + "," + pageNum.ToString();
                dtCRMdetails = datalib.GetDataTable(cnn, SQLString, "CRMData");

                //CLIENT DETAILS
                dsCRMData = new DataSet("RECRMDataSet");
                // Callers find the rows through the DataSet name RECRMDataSet and the table name
                // CRMData given above.
                dsCRMData.Tables.Add(dtCRMdetails);
            }
            catch (SqlException exSQL)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.LifeInsurenceCRMData.ProcessReportData() " + exSQL.Message, exSQL);
            }
            catch (SystemException exSys)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.LifeInsurenceCRMData.ProcessReportData() " + exSys.Message, exSys);
            }
            finally
            {
                commonLibSQLDAL = null;
                SQLString = null;
            }
            return dsCRMData;


        }
        
    }
}

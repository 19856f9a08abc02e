/*
 * Fetches portfolio rows for one group and member through spRECRMLifeInsurencePortFolioData and
 * returns them as one table, OutputData, inside a DataSet named RECRMDataSet. GroupID, MembID and
 * FilterBy are required. PolicyStatus is optional, and so are CallFrom and LookupType, which are
 * read together. Any argument that is absent is sent as an empty string literal.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    class LifeInsurenceCRMPortFolioDataMI
    {
        Shared.DataAccess.DataLib datalib = null;
        internal LifeInsurenceCRMPortFolioDataMI()
        { }
        internal LifeInsurenceCRMPortFolioDataMI(Shared.DataAccess.DataLib dataLibrary)
        {
            datalib = dataLibrary;
        }
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet dsPortFolioCRMData; //main dataset         
            DataTable dtPortFolioDetails = null;
            int GroupId = 0, CaseId = 0;
            string SQLString = "";
            string FilterBy=string.Empty;
            string polStatus = string.Empty;
            IDbConnection cnn = null;
            string CallFrom= string.Empty;
            string Lkptype=string.Empty;
            try
            {
                cnn =  datalib.GetConnection();
                GroupId = Convert.ToInt32(processParameters.Item("GroupID").Value);
                CaseId = Convert.ToInt32(processParameters.Item("MembID").Value);                
                FilterBy = Convert.ToString(processParameters.Item("FilterBy").Value);
                // Any exception while reading PolicyStatus is swallowed here, so polStatus stays
                // empty and the call continues.
                try
                { polStatus = Convert.ToString(processParameters.Item("PolicyStatus").Value); }
                catch
                { }              
                
                // LookupType is read only when CallFrom exists; without CallFrom both stay empty,
                // even if LookupType was supplied.
                if (processParameters.Item("CallFrom") != null)
                {
                    CallFrom = Convert.ToString(processParameters.Item("CallFrom").Value);
                    Lkptype = Convert.ToString(processParameters.Item("LookupType").Value);
                }              

                 // The argument order is group, member, filter, CallFrom, LookupType, then policy
                 // status, which differs from the order they were read; for example, 10, 7, "A"
                 // with nothing optional gives "10,7,'A','','',''".
                 SQLString = "EXECUTE " + Shared.VMGold.DBSettings.AppDBName(datalib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spRECRMLifeInsurencePortFolioData "
                    + GroupId.ToString() + "," + CaseId.ToString() + ",'" + FilterBy.Replace("'", "''") + "','" + CallFrom.Replace("'", "''") + "','" + Lkptype.Replace("'", "''") +"','" + polStatus.Replace("'", "''") + "'";
                 dtPortFolioDetails = datalib.GetDataTable(cnn, SQLString, "OutputData");

                // The table keeps the name OutputData inside RECRMDataSet, and callers read it by
                // those names.
                dsPortFolioCRMData = new DataSet("RECRMDataSet");
                dsPortFolioCRMData.Tables.Add(dtPortFolioDetails);
            }
            catch (SqlException exSQL)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.LifeInsurenceCRMPortFolioData.ProcessReportData() " + exSQL.Message, exSQL);
            }
            catch (SystemException exSys)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.LifeInsurenceCRMPortFolioData.ProcessReportData() " + exSys.Message, exSys);
            }
            finally
            {
                SQLString = null;
            }
            return dsPortFolioCRMData;
        }
    }
}

/*
 * Runs SQL text on the server named by the [Erp] section of HXErp.ini in the program directory and
 * returns the rows in a DataSet.
 */
using System.Data;
using System.Data.SqlClient;
using Pub_Class;

namespace SQLHelper
{
    public class ClsSqlHelper
    {
        public string sServer;
        public string sDataBase;
        public string sUser;
        public string sPassword;

        public ClsSqlHelper()
        {
            // The values are read once, here, and a missing file or key leaves "". The backslash
            // in the path also works off Windows because ReadIni turns it into the platform's
            // separator. RunProcReturn builds its connection string from these public fields on
            // every call, so changing them afterwards takes effect.
            sServer = ClsIni.ReadIni("Erp", "Server", ClsPub.AppPath + @"\HXErp.ini");
            sDataBase = ClsIni.ReadIni("Erp", "DataBase", ClsPub.AppPath + @"\HXErp.ini");
            sUser = ClsIni.ReadIni("Erp", "UserName", ClsPub.AppPath + @"\HXErp.ini");
            sPassword = ClsIni.ReadIni("Erp", "PassWord", ClsPub.AppPath + @"\HXErp.ini");
        }

        /// <summary>
        /// 执行sql,结果放入DataSet的sTableName表
        /// </summary>
        public DataSet RunProcReturn(string sSQL, string sTableName)
        {
            string sConnection = @"Data Source=" + sServer + ";DataBase=" + sDataBase + ";User ID=" + sUser + ";PWD=" + sPassword + " ";
            using (SqlConnection oConn = new SqlConnection(sConnection))
            {
                DataSet oDataSet = new DataSet();
                SqlDataAdapter oAdapter = new SqlDataAdapter(sSQL, oConn);
                // Fill opens and closes the connection itself.
                oAdapter.Fill(oDataSet, sTableName);
                return oDataSet;
            }
        }
    }
}

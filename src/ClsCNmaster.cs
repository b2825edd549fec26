/*
 * Connects to the master database of the server named in the Erp section of HXErp.ini, and maps an
 * account item string to its database name through the HDSystem_DataBases table. Both GetDataBase
 * overloads split the item on '-' and store the first two parts in ClsPub.AccNumber and
 * ClsPub.AccName. They then query, through a fresh ClsCNmaster, the row whose Number equals the
 * first part.
 */
using System;
using System.Linq;


using System.Data;
using System.Data.SqlClient;
using Pub_Class;

namespace SQLHelper
{
    public class ClsCNmaster : ClsCN
    {


        public ClsCNmaster()
            : base()
        {

            sServer = ClsIni.ReadIni("Erp", "Server", ClsPub.AppPath + @"\HXErp.ini");
            // Only the database name is fixed here; the server and credentials come from the Erp
            // section, so HDSystem_DataBases is read from master on that server.
            sDataBase = "master";
            sUser = ClsIni.ReadIni("Erp", "UserName", ClsPub.AppPath + @"\HXErp.ini");
            sPassword = ClsIni.ReadIni("Erp", "PassWord", ClsPub.AppPath + @"\HXErp.ini");

        }

        /// <summary>
        /// 1020-帐套-03Y-包装
        /// </summary>
        /// <param name="sItem"></param>
        /// <param name="sK3"></param>
        /// <returns></returns>
        public string GetDataBase(string sItem,ref string sK3)
        {
            string[] aItem;
            ClsCNmaster CNmaster = new ClsCNmaster();

           char spli = System.Convert.ToChar("-");

            // Example: "A-B-C" sets AccNumber to "A" and AccName to "B". An item with no '-' has
            // no second element, so reading aItem[1] throws IndexOutOfRangeException before any
            // query runs.
            aItem = sItem.Split(spli);

            ClsPub.AccNumber=aItem[0];
            ClsPub.AccName=aItem[1];


            // Single quotes in the number are doubled so the value stays inside the SQL string
            // literal.
            DataSet Ds = CNmaster.RunProcReturn("select DataBasesName,K3Erp from HDSystem_DataBases where Number='" + aItem[0].Replace("'", "''") + "'", "HDSystem_DataBases");
            if (Ds.Tables[0].Rows.Count > 0)
            {
                // sK3 is written only when a row matches.
                sK3 = Ds.Tables[0].Rows[0]["K3Erp"].ToString();
                return Ds.Tables[0].Rows[0]["DataBasesName"].ToString();
            }
            else
            {
                // With no matching row the result is an empty string, and sK3 keeps whatever the
                // caller passed in.
                return "";
            }
           

        }

        /// <summary>
        /// Does the same lookup and has the same ClsPub side effects as the overload above, but
        /// returns only DataBasesName.
        /// </summary>
        public string GetDataBase(string sItem)
        {
            string[] aItem;
            ClsCNmaster CNmaster = new ClsCNmaster();

            char spli = System.Convert.ToChar("-");

            aItem = sItem.Split(spli);

            ClsPub.AccNumber = aItem[0];
            ClsPub.AccName = aItem[1];


            DataSet Ds = CNmaster.RunProcReturn("select DataBasesName  From HDSystem_DataBases where Number='" + aItem[0].Replace("'", "''") + "'", "HDSystem_DataBases");
            if (Ds.Tables[0].Rows.Count > 0)
            {

                return Ds.Tables[0].Rows[0]["DataBasesName"].ToString();
            }
            else
            {
                return "";
            }
           

        }


    }


}

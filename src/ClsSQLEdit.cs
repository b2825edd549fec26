/*
 * Builds the text of one SQL INSERT statement piece by piece. Call set_BeginStr with the table
 * name to clear the state, then call set_AddFiled once per column. Each of those calls appends
 * ",name" to sSQL_Filed and ",literal" to sSQL_Value. Finally set_EndStr strips the leading commas
 * and writes the finished statement to sSQL_Last. The four public fields are the only state, so
 * one instance builds one statement at a time.
 */
using Pub_Class;
namespace SQLHelper
{
    public class ClsSQLEdit
    {
        //插入Sql变量
        public string sSQL_Table;//插入到的表
        public string sSQL_Filed;//插入的Filed
        public string sSQL_Value;//插入的值
        /// <summary>
        /// Stays empty until set_EndStr succeeds. It is also left empty when no column was added.
        /// </summary>
        public string sSQL_Last;//插入的语句


        /// <summary>
        /// 过程开始
        /// </summary>
        /// <param name="sTableName"></param>
        public void set_BeginStr(string sTableName)
        {
            sSQL_Table = sTableName;
            sSQL_Filed = "";
            sSQL_Value = "";
            sSQL_Last = "";
        }

        /// <summary>
        /// 过程结束
        /// </summary>
        public void set_EndStr()
        {
            // With nothing added since set_BeginStr, no statement is produced. Checking first also
            // keeps the Substring calls below from running on an empty string.
            if (sSQL_Filed.Trim() == "")
            {
                sSQL_Last = "";
            }
            else
            {
                // This drops the leading comma. Example: after set_AddFiled("A", 1) and
                // set_AddFiled("B", "x'y") on table T, the strings are ",A,B" and ",1,'x''y'".
                // That gives Insert into T(A,B)   values(1,'x''y'). A second set_EndStr call would
                // strip one more character, so it runs once per statement.
                sSQL_Filed = sSQL_Filed.Substring(1, sSQL_Filed.Length - 1);
                if (sSQL_Value.Trim() == "")
                {
                    sSQL_Last = "";
                }
                else
                {
                    sSQL_Value = sSQL_Value.Substring(1, sSQL_Value.Length - 1);
                    sSQL_Last = "Insert into " + sSQL_Table + "(" + sSQL_Filed + ")   values(" + sSQL_Value + ")";
                }
            }
        }

        /// <summary>
        /// Sql添加字段
        /// </summary>
        /// <param name="sFiledName"></param>
        /// <param name="sFiledValue"></param>
        public void set_AddFiled(string sFiledName, System.Object sFiledValue)
        {
            System.Type oSqlType;
            //取自变量的类型
            oSqlType = sFiledValue == null ? System.Type.GetType("System.DBNull") : sFiledValue.GetType();

            sSQL_Filed = sSQL_Filed + "," + sFiledName;
            if (oSqlType == System.Type.GetType("System.Double"))
            {
                // Numeric types are formatted with the invariant culture, so 1.5 is written as 1.5
                // even where the current culture uses a decimal comma.
                sSQL_Value = sSQL_Value + "," + System.Convert.ToString(sFiledValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (oSqlType == System.Type.GetType("System.Single"))
            {
                sSQL_Value = sSQL_Value + "," + System.Convert.ToString(sFiledValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (oSqlType == System.Type.GetType("System.Int16"))
            {
                sSQL_Value = sSQL_Value + "," + System.Convert.ToString(sFiledValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (oSqlType == System.Type.GetType("System.Int32"))
            {
                sSQL_Value = sSQL_Value + "," + System.Convert.ToString(sFiledValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (oSqlType == System.Type.GetType("System.Int64"))
            {
                sSQL_Value = sSQL_Value + "," + System.Convert.ToString(sFiledValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (oSqlType == System.Type.GetType("System.Decimal"))
            {
                sSQL_Value = sSQL_Value + "," + System.Convert.ToString(sFiledValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (oSqlType == System.Type.GetType("System.String") || oSqlType == System.Type.GetType("System.Guid") || oSqlType == System.Type.GetType("System.Char"))
            {
                // The text getdate(), in any letter case, is written unquoted so the server
                // evaluates it. Any other string, Guid or Char is quoted, with embedded single
                // quotes doubled.
                if (sFiledValue.ToString().ToLower() == "getdate()")
                {
                    sSQL_Value = sSQL_Value + "," + sFiledValue;
                }
                else
                {
                    sSQL_Value = sSQL_Value + ",'" + sFiledValue.ToString().Replace("'", "''") + "'";
                }
            }
            else if (oSqlType == System.Type.GetType("System.DateTime"))
            {
                // The "s" format gives the sortable pattern yyyy-MM-ddTHH:mm:ss, wrapped in
                // quotes.
                sSQL_Value = sSQL_Value + ",'" + ((System.DateTime)sFiledValue).ToString("s") + "'";
            }
            else if (oSqlType == System.Type.GetType("System.Boolean"))
            {

                // ClsPub.isBool decides whether the value is written as 1 or 0.
                if (ClsPub.isBool(sFiledValue))
                {
                    sSQL_Value += ",1";
                }
                else
                {
                    sSQL_Value += ",0";
                }

            }
            else if (oSqlType == System.Type.GetType("System.DBNull"))
            {
                sSQL_Value += ",NULL";
            }
            else
            {
                // Any other type is appended through its default string conversion, without
                // quotes.
                sSQL_Value = sSQL_Value + "," + sFiledValue;
            }

        }

    }

}

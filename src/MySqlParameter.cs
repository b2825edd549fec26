/*
 * Shortcut factories for SqlParameter. Both set the name, SqlDbType and value, and the second also
 * sets the size and direction needed for output or return-value parameters.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace SQLHelper
{
    public static class MySqlParameter
    {
        public static SqlParameter CreateSqlParamter (string sParameterName, SqlDbType oSqlDbType, object value)
        {
            SqlParameter oParameter = new SqlParameter(sParameterName, oSqlDbType);

            // A null value is kept as null. SQLHelper222.BuildQueryCommand replaces it with DBNull
            // only for Input and InputOutput parameters that pass through it.
            oParameter.Value = value;

            return oParameter;
        }

        public static SqlParameter CreateSqlParamter(string sParameterName, SqlDbType oSqlDbType, object value, Int32 iSize, ParameterDirection iDirection)
        {
            SqlParameter oParameter = new SqlParameter(sParameterName, oSqlDbType, iSize);

            oParameter.Value = value;

            oParameter.Direction = iDirection;

            return oParameter;
        }
    }


}

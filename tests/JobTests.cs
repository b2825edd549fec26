/*
 * Each test sets up what it needs through SQLHelper222 or OnMaster and then checks one library job
 * end to end: the per-database helper classes, the account-set lookup in master, parameters in and
 * out, transactions, errors and procedures. The tests don't rely on one another's order, because
 * they drop and recreate, replace or delete what they write before using it. Statements run as
 * PostgreSQL SQL, so the SQL here uses PostgreSQL functions and types.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using Pub_Class;
using SQLHelper;
using Xunit;

// The jobs of the library against the SQL Server stand-in that `bash stubs/start.sh` leaves running
public class JobTests
{
    // the calling program hands ExecuteNonQuery the ConnectionString of its app config
    static readonly string sConnection = ConfigurationManager.AppSettings["ConnectionString"];

    [Fact]
    public void ConfiguredConnectionsReachTheirOwnDatabases()
    {
        ClsSqlHelper[] aConnections = { new ClsCN(), new ClsCNK3(), new ClsCNK32(), new ClsCNK33(), new ClsCNSRM() };
        // The arrays pair up by index: each helper class is expected to reach the database at the
        // same position, so ClsCNK32 gives k32.
        string[] aDataBases = { "erp", "k3", "k32", "k33", "srm" };
        for (int i = 0; i < aConnections.Length; i++)
        {
            DataSet oSet = aConnections[i].RunProcReturn("select current_database() as db", "t_db");
            Assert.Equal(aDataBases[i], oSet.Tables["t_db"].Rows[0]["db"]);
        }
    }

    [Fact]
    public void AccountSetLookupReadsMaster()
    {
        // Deleting first lets the test run again without a duplicate 9102 row.
        OnMaster("delete from HDSystem_DataBases where Number = @Number", MySqlParameter.CreateSqlParamter("@Number", SqlDbType.VarChar, "9102"));
        OnMaster("insert into HDSystem_DataBases(Number, DataBasesName, K3Erp) values(@Number, @Name, @K3)",
            MySqlParameter.CreateSqlParamter("@Number", SqlDbType.VarChar, "9102"),
            MySqlParameter.CreateSqlParamter("@Name", SqlDbType.NVarChar, "erp_9102"),
            MySqlParameter.CreateSqlParamter("@K3", SqlDbType.NVarChar, "k3_9102"));

        string sK3 = "";
        // The first two '-' parts of the key are expected to become AccNumber and AccName, and the
        // trailing parts still let the row be found.
        Assert.Equal("erp_9102", new ClsCNmaster().GetDataBase("9102-帐套-03Y-包装", ref sK3));
        Assert.Equal("k3_9102", sK3);
        Assert.Equal("9102", ClsPub.AccNumber);
        Assert.Equal("帐套", ClsPub.AccName);
        Assert.Equal("erp_9102", new ClsCNmaster().GetDataBase("9102-帐套-03Y-包装"));
    }

    [Fact]
    public void UnknownAccountSetGivesEmpty()
    {
        // sK3 starts non-empty to show that a miss leaves the ref argument as it was.
        string sK3 = "unchanged";
        Assert.Equal("", new ClsCNmaster().GetDataBase("9199-无-03Y-包装", ref sK3));
        Assert.Equal("unchanged", sK3);
        Assert.Equal("", new ClsCNmaster().GetDataBase("9199-无"));
    }

    [Fact]
    public void TypedParametersReachTheSqlAndComeBack()
    {
        SQLHelper222.ExecuteSql("drop table if exists t_parts; create table t_parts(sName varchar(20), iQty int)");
        int iRows = SQLHelper222.ExecuteNonQuery(sConnection, CommandType.Text, "insert into t_parts(sName, iQty) values(@Name, @Qty)",
            MySqlParameter.CreateSqlParamter("@Name", SqlDbType.NVarChar, "螺丝"),
            MySqlParameter.CreateSqlParamter("@Qty", SqlDbType.Int, 7));
        Assert.Equal(1, iRows);
        Assert.Equal("螺丝", SQLHelper222.GetSingle("select sName from t_parts where iQty = 7"));

        SQLHelper222.ExecuteSql("create or replace function p_double(qty int, out total int) language sql as 'select qty * 2'");
        // DBNull with size 4 makes an output int, which is expected to come back as 42, 21
        // doubled.
        SqlParameter oTotal = MySqlParameter.CreateSqlParamter("@total", SqlDbType.Int, DBNull.Value, 4, ParameterDirection.Output);
        SQLHelper222.RunProcedure("p_double", new IDataParameter[] { MySqlParameter.CreateSqlParamter("@qty", SqlDbType.Int, 21), oTotal }, out int iAffected);
        Assert.Equal(42, oTotal.Value);
    }

    [Fact]
    public void QueriesOnTheAppConfig()
    {
        SQLHelper222.ExecuteSql("drop table if exists t_codes; create table t_codes(sCode varchar(10), iQty int)");
        foreach (string sCode in new[] { "A", "B" })
        {
            SQLHelper222.ExecuteNonQuery(sConnection, CommandType.Text, "insert into t_codes(sCode, iQty) values(@Code, 1)",
                MySqlParameter.CreateSqlParamter("@Code", SqlDbType.VarChar, sCode));
        }
        // ExecuteSql is expected to return the affected row count: 2 for the two rows inserted
        // above.
        Assert.Equal(2, SQLHelper222.ExecuteSql("update t_codes set iQty = iQty * 10"));
        // In PostgreSQL, sum over int is bigint, so the scalar comes back as a long: 2 rows times
        // 10 gives 20.
        Assert.Equal(20L, SQLHelper222.GetSingle("select sum(iQty) from t_codes"));
        DataSet oSet = SQLHelper222.Query("select sCode from t_codes order by sCode", "t_codes");
        Assert.Equal("B", oSet.Tables["t_codes"].Rows[1]["sCode"]);
        // a connection string of another database is the one used
        new ClsCNK3().RunProcReturn("drop table if exists t_other_db", "t_other_db");
        // Swapping the database in the configured string must send the statement to k3, which the
        // read through ClsCNK3 then confirms.
        SQLHelper222.ExecuteNonQuery(sConnection.Replace("Database=erp", "Database=k3"), CommandType.Text, "create table t_other_db as select current_database() as db");
        Assert.Equal("k3", new ClsCNK3().RunProcReturn("select db from t_other_db", "t_other_db").Tables["t_other_db"].Rows[0]["db"]);
        SQLHelper222.close();
    }

    [Fact]
    public void RejectedStatementComesBackWithItsMessage()
    {
        // Assert.Throws wants exactly Exception, not a subclass such as SqlException, and the
        // message is expected to carry PostgreSQL's text, which names the table.
        Exception oEx = Assert.Throws<Exception>(() => SQLHelper222.ExecuteSql("select * from t_no_such_table"));
        Assert.Contains("t_no_such_table", oEx.Message);
    }

    [Fact]
    public void GetSingleOnNoRowIsNull()
    {
        // No row gives null, not DBNull.Value, which Assert.Null would reject.
        Assert.Null(SQLHelper222.GetSingle("select current_database() where false"));
    }

    [Fact]
    public void QueriesOnTheIniErpConnection()
    {
        // getConn is expected to return an unopened connection built from the INI [Erp] values,
        // since Open on an open connection throws.
        using (SqlConnection oConn = SQLHelper222.getConn())
        {
            oConn.Open();
            Assert.Equal("erp", oConn.Database);
        }
        Assert.Equal("erp", SQLHelper222.ExecuteDataTable("select current_database() as db").Rows[0]["db"]);
    }

    [Fact]
    public void TransactionsCommitOrRollBack()
    {
        SQLHelper222.ExecuteSql("drop table if exists t_trans; create table t_trans(iNo int default 1)");
        Assert.True(SQLHelper222.ExecuteSqlTran(new ArrayList { "insert into t_trans default values", "insert into t_trans default values" }));
        Assert.Equal(2L, SQLHelper222.GetSingle("select count(*) from t_trans"));

        // The insert runs inside the transaction, so rolling back leaves the count at 2.
        SqlTransaction oTrans = SQLHelper222.GetSqlTransaction();
        Assert.Equal(1, SQLHelper222.ExecuteNonQuery(oTrans, CommandType.Text, "insert into t_trans(iNo) values(@No)",
            MySqlParameter.CreateSqlParamter("@No", SqlDbType.Int, 3)));
        oTrans.Rollback();
        Assert.Equal(2L, SQLHelper222.GetSingle("select count(*) from t_trans"));
    }

    [Fact]
    public void FailingTransactionKeepsNothing()
    {
        SQLHelper222.ExecuteSql("drop table if exists t_trans_fail; create table t_trans_fail(iNo int default 1)");
        // The second statement fails, so the first insert must be rolled back too, and false is
        // expected instead of an exception.
        Assert.False(SQLHelper222.ExecuteSqlTran(new ArrayList { "insert into t_trans_fail default values", "insert into t_no_such_table default values" }));
        Assert.Equal(0L, SQLHelper222.GetSingle("select count(*) from t_trans_fail"));
    }

    [Fact]
    public void StoredProceduresRunAsFunctions()
    {
        SQLHelper222.ExecuteSql("create or replace function p_items(n int) returns table(iNo int) language sql as 'select generate_series(1, n)';"
            + " create or replace function p_status(n int) returns int language sql as 'select n + 1'");
        // A fresh array is made for each call because a SqlParameter can sit in only one command's
        // collection at a time.
        IDataParameter[] Params() => new IDataParameter[] { MySqlParameter.CreateSqlParamter("@n", SqlDbType.Int, 3) };

        int iRead = 0;
        using (SqlDataReader oReader = SQLHelper222.RunProcedure("p_items", Params()))
        {
            while (oReader.Read())
            {
                iRead++;
            }
        }
        Assert.Equal(3, iRead);
        Assert.Equal(4, SQLHelper222.RunProcedure("p_status", Params(), out int iRows));
        Assert.Equal(3, SQLHelper222.RunProcedure("p_items", Params(), "t_items").Tables["t_items"].Rows.Count);
        Assert.Equal(3, SQLHelper222.RunProcedure("p_items", Params(), "t_items", 30).Tables["t_items"].Rows.Count);
    }

    // master is reached with the [Erp] login, as ClsCNmaster does, with the values as parameters
    static void OnMaster(string sSQL, params SqlParameter[] aParams)
    {
        ClsCNmaster oMaster = new ClsCNmaster();
        // Server, user and password come from the helper's [Erp] fields with the database set to
        // master, so the row lands where GetDataBase finds it.
        using (SqlConnection oConn = new SqlConnection("Data Source=" + oMaster.sServer + ";DataBase=master;User ID=" + oMaster.sUser + ";PWD=" + oMaster.sPassword))
        {
            oConn.Open();
            SqlCommand oCmd = new SqlCommand(sSQL, oConn);
            oCmd.Parameters.AddRange(aParams);
            oCmd.ExecuteNonQuery();
        }
    }
}

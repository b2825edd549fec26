/*
 * Builds an INSERT with ClsSQLEdit, checks its exact text, runs it and reads the row back, then
 * expects a statement with no fields to come out empty.
 */
using SQLHelper;
using Xunit;

public class ClsSQLEditTests
{
    [Fact]
    public void BuildsInsertStatement()
    {
        ClsSQLEdit oEdit = new ClsSQLEdit();
        oEdit.set_BeginStr("t_sqledit");
        oEdit.set_AddFiled("sName", "O'Neil");
        oEdit.set_AddFiled("iQty", 12);
        oEdit.set_AddFiled("bOk", true);
        oEdit.set_AddFiled("dDate", "getdate()");
        oEdit.set_EndStr();
        // A quote in a string is doubled, true becomes 1, and "getdate()" goes in unquoted.
        Assert.Equal("Insert into t_sqledit(sName,iQty,bOk,dDate)   values('O''Neil',12,1,getdate())", oEdit.sSQL_Last);

        SQLHelper222.ExecuteSql("drop table if exists t_sqledit; create table t_sqledit(sName varchar(20), iQty int, bOk int, dDate timestamp)");
        Assert.Equal(1, SQLHelper222.ExecuteSql(oEdit.sSQL_Last));
        Assert.Equal("O'Neil", SQLHelper222.GetSingle("select sName from t_sqledit where dDate is not null and bOk = 1"));

        oEdit.set_BeginStr("t_sqledit");
        oEdit.set_EndStr();
        Assert.Equal("", oEdit.sSQL_Last);
    }
}

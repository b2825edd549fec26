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
        Assert.Equal("Insert into t_sqledit(sName,iQty,bOk,dDate)   values('O''Neil',12,1,getdate())", oEdit.sSQL_Last);

        oEdit.set_BeginStr("t_sqledit");
        oEdit.set_EndStr();
        Assert.Equal("", oEdit.sSQL_Last);
    }
}

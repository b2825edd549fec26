// Part of the SQL Server stand-in (see TdsServer.cs).
// A parameter of an RPC call
public class Param
{
    public string sName;
    public bool bOutput;
    public object oValue;
}

using System;
using Pub_Class;
using SQLHelper;

// Registers an account set in master with the INSERT builder, then resolves it with GetDataBase.
// After `bash stubs/start.sh`: dotnet run --project example -- <number> <name> <database> <K3 database>
public class Program
{
    public static void Main(string[] aArgs)
    {
        ClsSQLEdit oEdit = new ClsSQLEdit();
        oEdit.set_BeginStr("HDSystem_DataBases");
        oEdit.set_AddFiled("Number", aArgs[0]);
        oEdit.set_AddFiled("DataBasesName", aArgs[2]);
        oEdit.set_AddFiled("K3Erp", aArgs[3]);
        oEdit.set_EndStr();
        new ClsCNmaster().RunProcReturn(oEdit.sSQL_Last, "HDSystem_DataBases");

        string sK3 = "";
        string sDataBase = new ClsCNmaster().GetDataBase(aArgs[0] + "-" + aArgs[1], ref sK3);
        Console.WriteLine("Account set " + ClsPub.AccNumber + " " + ClsPub.AccName + ": database " + sDataBase + ", K3 database " + sK3);
    }
}

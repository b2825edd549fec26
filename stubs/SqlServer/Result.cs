// Part of the SQL Server stand-in (see TdsServer.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Npgsql;

// The rows of one result set, read whole before any of them is sent
public class Result
{
    public string[] aNames;
    public Type[] aTypes;
    public byte[] aScales;
    public List<object[]> aRows = new List<object[]>();

    public Result(NpgsqlDataReader oReader)
    {
        aNames = Enumerable.Range(0, oReader.FieldCount).Select(oReader.GetName).ToArray();
        aTypes = Enumerable.Range(0, oReader.FieldCount).Select(oReader.GetFieldType).Select(t => t == typeof(DateOnly) ? typeof(DateTime) : t).ToArray();
        while (oReader.Read())
        {
            object[] aRow = new object[oReader.FieldCount];
            oReader.GetValues(aRow);
            aRows.Add(aRow.Select(o => o is DateOnly dDate ? dDate.ToDateTime(TimeOnly.MinValue) : o).ToArray());
        }
        // A decimal column's scale is the largest scale among its values, where SQL Server sends
        // the declared one.
        aScales = Enumerable.Range(0, aNames.Length).Select(i => Scale(aRows.Select(a => a[i]))).ToArray();
    }

    public static byte Scale(IEnumerable<object> aValues)
    {
        return (byte)aValues.OfType<decimal>().Select(d => (int)d.Scale).DefaultIfEmpty(0).Max();
    }

    public void Write(BinaryWriter w)
    {
        w.Write((byte)0x81);
        w.Write((ushort)aNames.Length);
        for (int i = 0; i < aNames.Length; i++)
        {
            w.Write(0);
            // Every column is marked nullable, whatever its definition.
            w.Write((ushort)0x0001);
            TdsServer.WriteType(w, aTypes[i], aScales[i]);
            TdsServer.BVarChar(w, aNames[i]);
        }
        foreach (object[] aRow in aRows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < aNames.Length; i++)
            {
                TdsServer.WriteValue(w, aTypes[i], aScales[i], aRow[i]);
            }
        }
    }
}

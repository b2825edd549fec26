// STAND-IN FOR SQL SERVER, for tests and tries only: this is not SQL Server.
// It speaks the part of TDS 7.4 (without TLS) that System.Data.SqlClient sends for the library's calls
// and hands every statement to PostgreSQL through Npgsql, untranslated: SQL given to it runs as
// PostgreSQL SQL. A procedure is the PostgreSQL function of that name. Not there: encryption, MARS,
// T-SQL, SQL Server's catalogs and system procedures (but sp_executesql), cursors, prepared handles,
// bulk copy, and parameter types other than those ReadParam takes.
// Start: SqlServer <address> <port> <Npgsql connection string of the PostgreSQL server>
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Npgsql;

public class TdsServer
{
    const int PacketSize = 4096;
    static readonly byte[] aCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly byte[] aTransaction = { 1, 0, 0, 0, 0, 0, 0, 0 };

    readonly NetworkStream oStream;
    readonly string sPgConnection;
    NpgsqlConnection oPg;
    byte bPacketId;

    TdsServer(NetworkStream oClientStream, string sPg)
    {
        oStream = oClientStream;
        sPgConnection = sPg;
    }

    public static void Main(string[] aArgs)
    {
        TcpListener oListener = new TcpListener(IPAddress.Parse(aArgs[0]), int.Parse(aArgs[1]));
        oListener.Start();
        Console.WriteLine("SQL Server stand-in listening on " + aArgs[0] + "," + aArgs[1]);
        while (true)
        {
            TcpClient oClient = oListener.AcceptTcpClient();
            new Thread(() => new TdsServer(oClient.GetStream(), aArgs[2]).Serve(oClient)) { IsBackground = true }.Start();
        }
    }

    void Serve(TcpClient oClient)
    {
        try
        {
            while (true)
            {
                byte[] aData = ReadMessage(out byte bType, out byte bStatus);
                MemoryStream oOut = new MemoryStream();
                BinaryWriter w = new BinaryWriter(oOut);
                if (bType == 0x12)
                {
                    // VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off)
                    w.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 11, 0, 0, 0, 0, 0, 2, 0, 0 });
                }
                else if (bType != 0x10)
                {
                    Request(bType, bStatus, aData, w);
                }
                else if (!Login(aData, w))
                {
                    Send(oOut.ToArray());
                    return;
                }
                Send(oOut.ToArray());
            }
        }
        catch (Exception)
        {
            // the client went away
        }
        finally
        {
            oClient.Close();
            oPg?.Dispose();
        }
    }

    byte[] ReadMessage(out byte bType, out byte bStatus)
    {
        MemoryStream oBody = new MemoryStream();
        byte[] aHead = new byte[8];
        bType = 0;
        bStatus = 0;
        for (bool bFirst = true; ; bFirst = false)
        {
            oStream.ReadExactly(aHead);
            if (bFirst)
            {
                bType = aHead[0];
                bStatus = aHead[1];
            }
            byte[] aPart = new byte[((aHead[2] << 8) | aHead[3]) - 8];
            oStream.ReadExactly(aPart);
            oBody.Write(aPart);
            if ((aHead[1] & 0x01) != 0)
            {
                return oBody.ToArray();
            }
        }
    }

    void Send(byte[] aData)
    {
        int iPos = 0;
        do
        {
            int iLen = Math.Min(PacketSize - 8, aData.Length - iPos);
            bool bLast = iPos + iLen == aData.Length;
            int iTotal = iLen + 8;
            oStream.Write(new byte[] { 0x04, (byte)(bLast ? 1 : 0), (byte)(iTotal >> 8), (byte)iTotal, 0, 0, ++bPacketId, 0 });
            oStream.Write(aData, iPos, iLen);
            iPos += iLen;
        }
        while (iPos < aData.Length);
    }

    bool Login(byte[] a, BinaryWriter w)
    {
        string Field(int iAt) => Encoding.Unicode.GetString(a, BitConverter.ToUInt16(a, iAt), BitConverter.ToUInt16(a, iAt + 2) * 2);
        int iPassword = BitConverter.ToUInt16(a, 44);
        byte[] aPassword = new byte[BitConverter.ToUInt16(a, 46) * 2];
        for (int i = 0; i < aPassword.Length; i++)
        {
            int b = a[iPassword + i] ^ 0xA5;
            aPassword[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
        }
        // The SQL Server login name, password and database become the PostgreSQL ones, so any
        // login PostgreSQL accepts is accepted.
        NpgsqlConnectionStringBuilder oBuilder = new NpgsqlConnectionStringBuilder(sPgConnection)
        {
            Username = Field(40),
            Password = Encoding.Unicode.GetString(aPassword),
            Database = Field(68)
        };
        try
        {
            oPg = new NpgsqlConnection(oBuilder.ConnectionString);
            oPg.Open();
        }
        catch (Exception oEx)
        {
            Error(w, oEx.Message);
            Done(w, 0xFD, 0x02, 0, 0);
            return false;
        }
        Token(w, 0xE3, t => { t.Write((byte)1); BVarChar(t, oBuilder.Database); BVarChar(t, ""); });
        Token(w, 0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(aCollation); t.Write((byte)0); });
        // 4096 is announced whatever packet size the login asked for, where SQL Server takes the
        // client's size.
        Token(w, 0xE3, t => { t.Write((byte)4); BVarChar(t, PacketSize.ToString()); BVarChar(t, PacketSize.ToString()); });
        Token(w, 0xAD, t => { t.Write(new byte[] { 1, 0x74, 0, 0, 4 }); BVarChar(t, "SQL Server stand-in"); t.Write(new byte[] { 11, 0, 0, 0 }); });
        Done(w, 0xFD, 0, 0, 0);
        return true;
    }

    void Request(byte bType, byte bStatus, byte[] aData, BinaryWriter w)
    {
        bool bRpc = bType == 0x03;
        try
        {
            // Only an open transaction is ended: session settings changed by the last user stay,
            // where SQL Server resets the whole session.
            if ((bStatus & 0x08) != 0)
            {
                // a pooled connection is reused: end what its last user left open
                new NpgsqlCommand("ROLLBACK", oPg).ExecuteNonQuery();
            }
            BinaryReader r = new BinaryReader(new MemoryStream(aData));
            if (bType != 0x06)
            {
                r.ReadBytes(r.ReadInt32() - 4);
            }
            if (bType == 0x01)
            {
                Run(w, Encoding.Unicode.GetString(r.ReadBytes(aData.Length)), new List<Param>(), false, false);
            }
            else if (bRpc)
            {
                Rpc(r, w);
            }
            else if (bType == 0x0E)
            {
                Transaction(r.ReadUInt16(), w);
            }
            else
            {
                // Attention and any other message type only get a DONE with the attention bit.
                // Each request has finished before the next message is read, so unlike SQL Server
                // there is nothing left to cancel.
                Done(w, 0xFD, 0x20, 0, 0);
            }
        }
        catch (Exception oEx)
        {
            Error(w, oEx is PostgresException oPgEx ? oPgEx.MessageText : oEx.Message);
            Done(w, (byte)(bRpc ? 0xFE : 0xFD), 0x02, 0, 0);
        }
    }

    void Transaction(ushort iRequest, BinaryWriter w)
    {
        // 5 begin, 7 commit, 8 rollback; the ENVCHANGE that SqlClient waits for is 8, 9 or 10
        bool bBegin = iRequest == 5;
        // Only begin and commit are told apart: any other request rolls back, and the isolation
        // level and name sent with a begin are not read.
        new NpgsqlCommand(bBegin ? "BEGIN" : iRequest == 7 ? "COMMIT" : "ROLLBACK", oPg).ExecuteNonQuery();
        // the new value is the transaction's descriptor on begin, the old one on commit and rollback
        byte[] aNew = bBegin ? aTransaction : Array.Empty<byte>();
        // Every transaction gets the same descriptor, where SQL Server gives each its own.
        byte[] aOld = bBegin ? Array.Empty<byte>() : aTransaction;
        Token(w, 0xE3, t =>
        {
            t.Write((byte)(bBegin ? 8 : iRequest == 7 ? 9 : 10));
            t.Write((byte)aNew.Length);
            t.Write(aNew);
            t.Write((byte)aOld.Length);
            t.Write(aOld);
        });
        Done(w, 0xFD, 0, 0, 0);
    }

    void Rpc(BinaryReader r, BinaryWriter w)
    {
        int iNameLength = r.ReadUInt16();
        string sProc = iNameLength == 0xFFFF ? "#" + r.ReadUInt16() : Encoding.Unicode.GetString(r.ReadBytes(iNameLength * 2));
        r.ReadUInt16();
        List<Param> aParams = new List<Param>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            aParams.Add(ReadParam(r));
        }
        if (sProc == "#10")
        {
            // sp_executesql: the statement, its declarations, then the parameters
            Run(w, (string)aParams[0].oValue, aParams.Skip(2).ToList(), true, false);
        }
        else
        {
            // A procedure becomes a call of the PostgreSQL function with only the input
            // parameters, by name. Output parameters are not passed; they are filled afterwards
            // from the same-named columns of the first row of the first result, where SQL Server
            // lets the procedure set them.
            string sArgs = string.Join(", ", aParams.Where(p => !p.bOutput).Select(p => p.sName));
            Run(w, "SELECT * FROM " + sProc + "(" + sArgs + ")", aParams, true, true);
        }
    }

    void Run(BinaryWriter w, string sSQL, List<Param> aParams, bool bRpc, bool bProc)
    {
        List<Result> aResults = new List<Result>();
        int iAffected;
        using (NpgsqlCommand oCmd = new NpgsqlCommand(sSQL, oPg))
        {
            foreach (Param oParam in aParams.Where(p => !p.bOutput))
            {
                oCmd.Parameters.AddWithValue(oParam.sName, oParam.oValue ?? DBNull.Value);
            }
            using (NpgsqlDataReader oReader = oCmd.ExecuteReader())
            {
                do
                {
                    if (oReader.FieldCount > 0)
                    {
                        aResults.Add(new Result(oReader));
                    }
                }
                while (oReader.NextResult());
                iAffected = oReader.RecordsAffected;
            }
        }

        List<Param> aOutputs = aParams.Where(p => p.bOutput).ToList();
        Result oFirst = aResults.FirstOrDefault();
        // a function that returns one integer is a procedure's RETURN value
        bool bReturn = bProc && aOutputs.Count == 0 && aResults.Count == 1 && oFirst.aRows.Count == 1
            && oFirst.aTypes.Length == 1 && Type.GetTypeCode(oFirst.aTypes[0]) is TypeCode.Int16 or TypeCode.Int32 or TypeCode.Int64;
        foreach (Result oResult in bReturn ? new List<Result>() : aResults)
        {
            oResult.Write(w);
            Done(w, (byte)(bRpc ? 0xFF : 0xFD), 0x11, 0xC1, oResult.aRows.Count);
        }
        if (bProc)
        {
            w.Write((byte)0x79);
            w.Write(bReturn ? Convert.ToInt32(oFirst.aRows[0][0]) : 0);
            foreach (Param oParam in aOutputs)
            {
                int iColumn = oFirst == null ? -1 : Array.FindIndex(oFirst.aNames, s => s.Equals(oParam.sName.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
                Type oType = iColumn < 0 ? typeof(string) : oFirst.aTypes[iColumn];
                object oValue = iColumn < 0 || oFirst.aRows.Count == 0 ? null : oFirst.aRows[0][iColumn];
                byte bScale = Result.Scale(new[] { oValue });
                w.Write((byte)0xAC);
                w.Write((ushort)aParams.IndexOf(oParam));
                BVarChar(w, oParam.sName);
                w.Write((byte)1);
                w.Write(0);
                w.Write((ushort)1);
                WriteType(w, oType, bScale);
                WriteValue(w, oType, bScale, oValue);
            }
        }
        // One DONE count is sent for the whole command, and only when no result set came back,
        // where SQL Server sends one per statement.
        bool bCount = aResults.Count == 0 && iAffected >= 0;
        Done(w, (byte)(bRpc ? 0xFE : 0xFD), (ushort)(bCount ? 0x10 : 0), 0, bCount ? iAffected : 0);
    }

    static Param ReadParam(BinaryReader r)
    {
        Param oParam = new Param { sName = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)) };
        oParam.bOutput = (r.ReadByte() & 0x01) != 0;
        byte bType = r.ReadByte();
        int iLength;
        switch (bType)
        {
            case 0x26: // INTN: TinyInt, SmallInt, Int, BigInt
                r.ReadByte();
                iLength = r.ReadByte();
                // A tinyint, length 1, is passed on as a smallint.
                oParam.oValue = iLength switch { 0 => null, 1 => (short)r.ReadByte(), 2 => r.ReadInt16(), 4 => r.ReadInt32(), _ => (object)r.ReadInt64() };
                break;
            case 0x68: // BITN
                r.ReadByte();
                oParam.oValue = r.ReadByte() == 0 ? null : r.ReadByte() != 0;
                break;
            case 0x6D: // FLTN: Real, Float
                r.ReadByte();
                iLength = r.ReadByte();
                oParam.oValue = iLength switch { 0 => null, 4 => r.ReadSingle(), _ => (object)r.ReadDouble() };
                break;
            case 0x6A: // DECIMALN, NUMERICN
            case 0x6C:
                r.ReadByte();
                byte bPrecision = r.ReadByte(), bScale = r.ReadByte();
                iLength = r.ReadByte();
                if (iLength > 0)
                {
                    bool bPositive = r.ReadByte() == 1;
                    byte[] aBytes = new byte[16];
                    r.Read(aBytes, 0, iLength - 1);
                    int[] aData = Enumerable.Range(0, 4).Select(i => BitConverter.ToInt32(aBytes, i * 4)).ToArray();
                    oParam.oValue = new SqlDecimal(bPrecision, bScale, bPositive, aData).Value;
                }
                break;
            case 0x6F: // DATETIMN
                r.ReadByte();
                oParam.oValue = r.ReadByte() == 0 ? null : new DateTime(1900, 1, 1).AddDays(r.ReadInt32()).AddTicks(r.ReadUInt32() * 100000L / 3);
                break;
            case 0xE7: // NVARCHAR, NCHAR, VARCHAR, CHAR: short, or PLP for (MAX)
            case 0xEF:
            case 0xA7:
            case 0xAF:
                bool bMax = r.ReadUInt16() == 0xFFFF;
                r.ReadBytes(5);
                byte[] aText = bMax ? ReadPlp(r) : (iLength = r.ReadUInt16()) == 0xFFFF ? null : r.ReadBytes(iLength);
                // VARCHAR and CHAR bytes, like TEXT below, are decoded as Latin-1 whatever
                // collation the client sent, where SQL Server uses the collation's code page.
                oParam.oValue = aText == null ? null : (bType >= 0xE7 ? Encoding.Unicode : Encoding.Latin1).GetString(aText);
                break;
            case 0x63: // NTEXT, TEXT
            case 0x23:
                r.ReadBytes(9);
                iLength = r.ReadInt32();
                oParam.oValue = iLength < 0 ? null : (bType == 0x63 ? Encoding.Unicode : Encoding.Latin1).GetString(r.ReadBytes(iLength));
                break;
            default:
                throw new NotSupportedException("The SQL Server stand-in does not take parameters of TDS type 0x" + bType.ToString("X2") + " (" + oParam.sName + ")");
        }
        return oParam;
    }

    static byte[] ReadPlp(BinaryReader r)
    {
        if (r.ReadUInt64() == ulong.MaxValue)
        {
            return null;
        }
        MemoryStream oData = new MemoryStream();
        for (int iChunk = r.ReadInt32(); iChunk > 0; iChunk = r.ReadInt32())
        {
            oData.Write(r.ReadBytes(iChunk));
        }
        return oData.ToArray();
    }

    public static void WriteType(BinaryWriter w, Type oType, byte bScale)
    {
        // Types follow the .NET value type, not the column definition: decimals always have
        // precision 38, dates are the 8-byte datetime with its 1/300-second steps, and every other
        // column, binary ones included, is NVARCHAR(MAX). SQL Server sends the declared type,
        // length and precision instead.
        switch (Type.GetTypeCode(oType))
        {
            case TypeCode.Int16:
            case TypeCode.Int32:
            case TypeCode.Int64:
                w.Write(new byte[] { 0x26, (byte)Size(oType) });
                break;
            case TypeCode.Boolean:
                w.Write(new byte[] { 0x68, 1 });
                break;
            case TypeCode.Single:
            case TypeCode.Double:
                w.Write(new byte[] { 0x6D, (byte)Size(oType) });
                break;
            case TypeCode.Decimal:
                w.Write(new byte[] { 0x6A, 17, 38, bScale });
                break;
            case TypeCode.DateTime:
                w.Write(new byte[] { 0x6F, 8 });
                break;
            default: // NVARCHAR(MAX)
                w.Write((byte)0xE7);
                w.Write((ushort)0xFFFF);
                w.Write(aCollation);
                break;
        }
    }

    public static void WriteValue(BinaryWriter w, Type oType, byte bScale, object oValue)
    {
        bool bNull = oValue == null || oValue is DBNull;
        TypeCode iCode = Type.GetTypeCode(oType);
        if (bNull && iCode is TypeCode.Int16 or TypeCode.Int32 or TypeCode.Int64 or TypeCode.Boolean or TypeCode.Single or TypeCode.Double or TypeCode.Decimal or TypeCode.DateTime)
        {
            w.Write((byte)0);
            return;
        }
        switch (iCode)
        {
            case TypeCode.Int16:
            case TypeCode.Int32:
            case TypeCode.Int64:
            case TypeCode.Single:
            case TypeCode.Double:
                w.Write((byte)Size(oType));
                w.Write(iCode switch
                {
                    TypeCode.Int16 => BitConverter.GetBytes((short)oValue),
                    TypeCode.Int32 => BitConverter.GetBytes((int)oValue),
                    TypeCode.Int64 => BitConverter.GetBytes((long)oValue),
                    TypeCode.Single => BitConverter.GetBytes((float)oValue),
                    _ => BitConverter.GetBytes((double)oValue)
                });
                break;
            case TypeCode.Boolean:
                w.Write(new byte[] { 1, (byte)((bool)oValue ? 1 : 0) });
                break;
            case TypeCode.Decimal:
                decimal dValue = (decimal)oValue;
                SqlDecimal oDecimal = SqlDecimal.AdjustScale(new SqlDecimal(dValue), bScale - dValue.Scale, false);
                w.Write((byte)17);
                w.Write((byte)(oDecimal.IsPositive ? 1 : 0));
                foreach (int iPart in oDecimal.Data)
                {
                    w.Write(iPart);
                }
                break;
            case TypeCode.DateTime:
                DateTime dtValue = (DateTime)oValue;
                w.Write((byte)8);
                w.Write((dtValue.Date - new DateTime(1900, 1, 1)).Days);
                w.Write((uint)((dtValue.TimeOfDay.Ticks * 3 + 50000) / 100000));
                break;
            default: // PLP: total length, one chunk, terminator
                if (bNull)
                {
                    w.Write(ulong.MaxValue);
                    return;
                }
                byte[] aText = Encoding.Unicode.GetBytes(Convert.ToString(oValue, CultureInfo.InvariantCulture));
                w.Write((long)aText.Length);
                if (aText.Length > 0)
                {
                    w.Write(aText.Length);
                    w.Write(aText);
                }
                w.Write(0);
                break;
        }
    }

    static int Size(Type oType)
    {
        return oType == typeof(short) ? 2 : oType == typeof(int) || oType == typeof(float) ? 4 : 8;
    }

    static void Error(BinaryWriter w, string sMessage)
    {
        Token(w, 0xAA, t =>
        {
            t.Write(50000);
            t.Write((byte)1);
            t.Write((byte)16);
            t.Write((ushort)sMessage.Length);
            t.Write(Encoding.Unicode.GetBytes(sMessage));
            BVarChar(t, "SQL Server stand-in");
            BVarChar(t, "");
            t.Write(1);
        });
    }

    static void Done(BinaryWriter w, byte bToken, ushort iStatus, ushort iCommand, long lCount)
    {
        w.Write(bToken);
        w.Write(iStatus);
        w.Write(iCommand);
        w.Write(lCount);
    }

    static void Token(BinaryWriter w, byte bToken, Action<BinaryWriter> oBody)
    {
        MemoryStream oData = new MemoryStream();
        oBody(new BinaryWriter(oData));
        w.Write(bToken);
        w.Write((ushort)oData.Length);
        w.Write(oData.ToArray());
    }

    public static void BVarChar(BinaryWriter w, string sText)
    {
        w.Write((byte)sText.Length);
        w.Write(Encoding.Unicode.GetBytes(sText));
    }
}

// Stand-in for SQL Server (not the real server): reading TDS parameter values and writing the
// result tokens that Microsoft.Data.SqlClient expects.
using System.Buffers.Binary;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Typy kolumn wyniku, jakie wysłałby SQL Server.</summary>
public enum TypKolumny { Int, BigInt, Bit, Float, Decimal, DateTime, NVarchar }

/// <summary>Czyta parametry RPC: TYPE_INFO i wartość w tym typie.</summary>
internal sealed class CzytnikTds(byte[] dane, int pozycja)
{
    private int _p = pozycja;
    private Encoding _kodowanie = Encoding.Unicode;

    public bool Koniec => _p >= dane.Length;
    public byte Bajt() => dane[_p++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(dane.AsSpan(_p)); _p += 2; return v; }
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(dane.AsSpan(_p)); _p += 4; return v; }
    public void Pomin(int ile) => _p += ile;
    public string BVarchar() { int n = Bajt(); var s = Encoding.Unicode.GetString(dane, _p, n * 2); _p += n * 2; return s; }
    private byte[] Bajty(int n) { var b = dane.AsSpan(_p, n).ToArray(); _p += n; return b; }

    private void Kolacja()
    {
        // LCID 0x0415 (polski) → strona kodowa 1250, inaczej 1252; dla parametrów varchar.
        var lcid = BinaryPrimitives.ReadUInt16LittleEndian(dane.AsSpan(_p)) & 0xFFFF;
        // Only LCID 0x0415 maps to code page 1250, and every other collation falls back to 1252,
        // whereas SQL Server uses the code page of each collation.
        _kodowanie = Encoding.GetEncoding(lcid == 0x0415 ? 1250 : 1252);
        _p += 5;
    }

    public object? Wartosc()
    {
        var typ = Bajt();
        switch (typ)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
            {
                Bajt();
                int n = Bajt();
                if (n == 0) return null;
                var b = Bajty(n);
                return typ switch
                {
                    0x26 => n == 8 ? BinaryPrimitives.ReadInt64LittleEndian(b) : n == 4 ? BinaryPrimitives.ReadInt32LittleEndian(b) : n == 2 ? BinaryPrimitives.ReadInt16LittleEndian(b) : b[0],
                    0x68 => b[0] != 0,
                    0x6D => n == 8 ? BitConverter.ToDouble(b) : BitConverter.ToSingle(b),
                    0x24 => new Guid(b),
                    _ => n == 8
                        ? new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(b)).AddMilliseconds(BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(4)) * 10 / 3.0)
                        : new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadUInt16LittleEndian(b)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(2)))
                };
            }
            case 0x6A: case 0x6C:
            {
                Bajt(); Bajt();
                int skala = Bajt();
                int n = Bajt();
                if (n == 0) return null;
                var znak = Bajt();
                var modul = Bajty(n - 1);
                var liczba = new System.Numerics.BigInteger(modul, isUnsigned: true, isBigEndian: false);
                var d = (decimal)liczba / (decimal)System.Numerics.BigInteger.Pow(10, skala);
                return znak == 1 ? d : -d;
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
            {
                var maks = U16();
                var znakowy = typ is not (0xA5 or 0xAD);
                if (znakowy) Kolacja();
                var unicode = typ is 0xE7 or 0xEF;
                byte[]? b;
                if (maks == 0xFFFF)
                {
                    var calosc = BinaryPrimitives.ReadUInt64LittleEndian(dane.AsSpan(_p)); _p += 8;
                    if (calosc == ulong.MaxValue) return null;
                    var ms = new MemoryStream();
                    for (uint k; (k = U32()) != 0;) ms.Write(Bajty((int)k));
                    b = ms.ToArray();
                }
                else
                {
                    var n = U16();
                    if (n == 0xFFFF) return null;
                    b = Bajty(n);
                }
                return !znakowy ? b : unicode ? Encoding.Unicode.GetString(b) : _kodowanie.GetString(b);
            }
            case 0x63: case 0x23:
            {
                U32(); Kolacja();
                var n = U32();
                if (n == 0xFFFFFFFF) return null;
                var b = Bajty((int)n);
                return typ == 0x63 ? Encoding.Unicode.GetString(b) : _kodowanie.GetString(b);
            }
            default:
                // Parameter types not handled above, such as date, time or datetime2, throw here,
                // while SQL Server accepts them.
                throw new NotSupportedException($"Typ parametru TDS 0x{typ:X2} nieobsługiwany.");
        }
    }
}

/// <summary>Składa tokeny odpowiedzi: ENVCHANGE, COLMETADATA, ROW, DONE, ERROR.</summary>
internal sealed class ZapisTokenow
{
    /// <summary>Polish_CI_AS: LCID 0x0415, strona kodowa 1250.</summary>
    public static readonly byte[] Kolacja = [0x15, 0x04, 0xD0, 0x00, 0x00];

    private readonly MemoryStream _ms = new();

    public byte[] ToArray() => _ms.ToArray();
    public void Bajt(byte b) => _ms.WriteByte(b);
    public void Bajty(ReadOnlySpan<byte> b) => _ms.Write(b);
    public void U16(ushort v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, v); _ms.Write(b); }
    public void U32(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); _ms.Write(b); }
    public void U64(ulong v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(b, v); _ms.Write(b); }
    public void BVarchar(string s) { Bajt((byte)s.Length); Bajty(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(byte typ, string nowa, string stara)
    {
        Bajt(0xE3); U16((ushort)(3 + (nowa.Length + stara.Length) * 2));
        Bajt(typ); BVarchar(nowa); BVarchar(stara);
    }

    public void EnvChangeBajty(byte typ, byte[] nowa)
    {
        Bajt(0xE3); U16((ushort)(3 + nowa.Length));
        Bajt(typ); Bajt((byte)nowa.Length); Bajty(nowa); Bajt(0);
    }

    public void Done(byte token, ushort status, ushort polecenie, ulong wiersze)
    {
        Bajt(token); U16(status); U16(polecenie); U64(wiersze);
    }

    public void Blad(int numer, string komunikat)
    {
        var serwer = "stand-in";
        Bajt(0xAA);
        U16((ushort)(4 + 1 + 1 + 2 + komunikat.Length * 2 + 1 + serwer.Length * 2 + 1 + 4));
        // Every error is sent with state 1 and severity 16, with line number 1 and no procedure
        // name; SQL Server reports the actual values.
        U32((uint)numer); Bajt(1); Bajt(16);
        U16((ushort)komunikat.Length); Bajty(Encoding.Unicode.GetBytes(komunikat));
        BVarchar(serwer); BVarchar(""); U32(1);
    }

    public void Kolumny(IReadOnlyList<(string nazwa, TypKolumny typ, int skala)> kolumny)
    {
        Bajt(0x81); U16((ushort)kolumny.Count);
        foreach (var (nazwa, typ, skala) in kolumny)
        {
            // Every column is described as nullable with user type 0, even where SQL Server would
            // mark a NOT NULL column.
            U32(0); U16(0x0001);
            switch (typ)
            {
                case TypKolumny.Int: Bajty([0x26, 4]); break;
                case TypKolumny.BigInt: Bajty([0x26, 8]); break;
                case TypKolumny.Bit: Bajty([0x68, 1]); break;
                case TypKolumny.Float: Bajty([0x6D, 8]); break;
                // Decimal columns always claim precision 38, and any other text column is
                // described as nvarchar(max) in Polish_CI_AS, rather than with the column's
                // declared type.
                case TypKolumny.Decimal: Bajty([0x6A, 17, 38, (byte)skala]); break;
                case TypKolumny.DateTime: Bajty([0x6F, 8]); break;
                default: Bajty([0xE7, 0xFF, 0xFF]); Bajty(Kolacja); break;
            }
            BVarchar(nazwa);
        }
    }

    public void Wiersz(IReadOnlyList<(string nazwa, TypKolumny typ, int skala)> kolumny, object?[] wartosci)
    {
        Bajt(0xD1);
        for (var i = 0; i < kolumny.Count; i++)
        {
            var v = wartosci[i];
            var (_, typ, skala) = kolumny[i];
            if (v is null or DBNull)
            {
                if (typ == TypKolumny.NVarchar) U64(ulong.MaxValue); else Bajt(0);
                continue;
            }
            switch (typ)
            {
                case TypKolumny.Int: Bajt(4); U32((uint)Convert.ToInt32(v)); break;
                case TypKolumny.BigInt: Bajt(8); U64((ulong)Convert.ToInt64(v)); break;
                case TypKolumny.Bit: Bajt(1); Bajt(Convert.ToDouble(v) != 0 ? (byte)1 : (byte)0); break;
                case TypKolumny.Float: Bajt(8); U64((ulong)BitConverter.DoubleToInt64Bits(Convert.ToDouble(v))); break;
                case TypKolumny.Decimal:
                {
                    var d = Math.Round(Convert.ToDecimal(v, System.Globalization.CultureInfo.InvariantCulture), skala);
                    var modul = new System.Numerics.BigInteger(Math.Abs(d) * (decimal)Math.Pow(10, skala));
                    var b = new byte[16];
                    modul.TryWriteBytes(b, out _, isUnsigned: true);
                    Bajt(17); Bajt(d < 0 ? (byte)0 : (byte)1); Bajty(b);
                    break;
                }
                case TypKolumny.DateTime:
                {
                    var dt = v is DateTime t ? t : DateTime.Parse(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)!, System.Globalization.CultureInfo.InvariantCulture);
                    Bajt(8); U32((uint)(dt.Date - new DateTime(1900, 1, 1)).Days);
                    U32((uint)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                }
                default:
                {
                    var b = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)!);
                    U64((ulong)b.Length);
                    if (b.Length > 0) { U32((uint)b.Length); Bajty(b); }
                    U32(0);
                    break;
                }
            }
        }
    }
}

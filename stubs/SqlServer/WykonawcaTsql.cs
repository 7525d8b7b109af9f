// Stand-in for SQL Server (not the real server): runs the T-SQL that the program sends on SQLite,
// after rewriting it by general rules (TOP, ISNULL, string +, STUFF(... FOR XML PATH('')) lists,
// CONVERT with style 120, DECLARE/SET/IF/BEGIN/END scripts), and types the result columns as
// SQL Server would: from CAST/CONVERT/COUNT/literals in the select list, then from the declared
// column types of schema.sql, then from the values.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

internal sealed partial class WykonawcaTsql(string plikBazy) : IDisposable
{
    private readonly SqliteConnection _baza = Otworz(plikBazy);

    private static SqliteConnection Otworz(string plik)
    {
        var c = new SqliteConnection($"Data Source={plik};Pooling=False");
        c.Open();
        return c;
    }

    public void Dispose() => _baza.Dispose();

    private sealed record Wynik(List<(string nazwa, TypKolumny typ, int skala)>? Kolumny, List<object?[]> Wiersze, ushort Polecenie, int Liczba);

    /// <summary>Wykonuje partię (lub sp_executesql) i zapisuje tokeny odpowiedzi.</summary>
    public void Wykonaj(string sql, Dictionary<string, object?> parametry, ZapisTokenow z, bool rpc)
    {
        var wyniki = new List<Wynik>();
        string? blad = null;
        var zmienne = new Dictionary<string, object?>(parametry, StringComparer.OrdinalIgnoreCase);
        try
        {
            var instrukcje = Podziel(sql);
            for (var i = 0; i < instrukcje.Count;) i = Blok(instrukcje, i, true, zmienne, wyniki);
        }
        catch (Exception ex) { blad = ex.Message; }

        var tokenDone = rpc ? (byte)0xFF : (byte)0xFD;
        for (var i = 0; i < wyniki.Count; i++)
        {
            var w = wyniki[i];
            if (w.Kolumny is not null)
            {
                z.Kolumny(w.Kolumny);
                foreach (var wiersz in w.Wiersze) z.Wiersz(w.Kolumny, wiersz);
            }
            var wiecej = rpc || blad is not null || i < wyniki.Count - 1 ? 0x01 : 0;
            z.Done(tokenDone, (ushort)(0x10 | wiecej), w.Polecenie, (ulong)Math.Max(w.Liczba, 0));
        }
        if (blad is not null)
        {
            // Every failure goes out as error number 50000 with the SQLite exception text. SQL
            // Server instead sends the number and message of its own error.
            z.Blad(50000, blad);
            if (!rpc) { z.Done(0xFD, 0x02, 0, 0); return; }
            z.Done(0xFF, 0x03, 0, 0);
        }
        if (rpc)
        {
            // The return status sent after an RPC is always 0 here, even when the batch failed.
            // SQL Server's sp_executesql returns a non-zero status on failure.
            z.Bajt(0x79); z.U32(0);
            z.Done(0xFE, (ushort)(blad is null ? 0 : 0x02), 0xE0, 0);
        }
        else if (wyniki.Count == 0) z.Done(0xFD, 0, 0, 0);
    }

    // ── Skrypty: DECLARE, SET, IF … BEGIN … END ───────────────────────────────

    private int Blok(List<string> st, int i, bool wykonuj, Dictionary<string, object?> zmienne, List<Wynik> wyniki)
    {
        var s = st[i];
        switch (PierwszeSlowo(s))
        {
            case "BEGIN":
                i++;
                while (i < st.Count && PierwszeSlowo(st[i]) != "END") i = Blok(st, i, wykonuj, zmienne, wyniki);
                return i + 1;
            case "IF":
                var warunek = wykonuj && Convert.ToInt64(Skalar($"CASE WHEN {s[2..]} THEN 1 ELSE 0 END", zmienne) ?? 0L) == 1;
                i = Blok(st, i + 1, warunek, zmienne, wyniki);
                if (i < st.Count && PierwszeSlowo(st[i]) == "ELSE") i = Blok(st, i + 1, wykonuj && !warunek, zmienne, wyniki);
                return i;
        }
        if (!wykonuj) return i + 1;

        var m = Deklaracja().Match(s);
        if (m.Success)
        {
            zmienne[m.Groups[1].Value] = m.Groups[3].Success ? Skalar(m.Groups[3].Value, zmienne) : null;
            return i + 1;
        }
        m = Przypisanie().Match(s);
        if (m.Success)
        {
            zmienne[m.Groups[1].Value] = Skalar(m.Groups[2].Value, zmienne);
            return i + 1;
        }
        wyniki.Add(Instrukcja(s, zmienne));
        return i + 1;
    }

    private object? Skalar(string wyrazenie, Dictionary<string, object?> zmienne)
    {
        var w = Instrukcja("SELECT " + wyrazenie, zmienne);
        return w.Wiersze.Count > 0 ? w.Wiersze[0][0] : null;
    }

    private Wynik Instrukcja(string sql, Dictionary<string, object?> zmienne)
    {
        using var cmd = _baza.CreateCommand();
        cmd.CommandText = Przepisz(sql);
        // Decimal parameters are bound as double, so digits beyond double precision are rounded,
        // unlike SQL Server's exact decimal parameters. DateTime and Guid values are passed as
        // text.
        foreach (var (nazwa, wartosc) in zmienne)
            cmd.Parameters.AddWithValue(nazwa.StartsWith('@') ? nazwa : "@" + nazwa, wartosc switch
            {
                null => DBNull.Value,
                decimal d => (double)d,
                bool b => b ? 1L : 0L,
                DateTime dt => dt.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                Guid g => g.ToString(),
                _ => wartosc
            });
        using var czytnik = cmd.ExecuteReader();
        var slowo = PierwszeSlowo(sql);
        if (czytnik.FieldCount == 0)
            return new Wynik(null, [], slowo switch { "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 }, czytnik.RecordsAffected);

        var zadeklarowane = Enumerable.Range(0, czytnik.FieldCount).Select(k => czytnik.GetDataTypeName(k)).ToArray();
        var wiersze = new List<object?[]>();
        while (czytnik.Read())
        {
            var wiersz = new object?[czytnik.FieldCount];
            for (var k = 0; k < wiersz.Length; k++) wiersz[k] = czytnik.IsDBNull(k) ? null : czytnik.GetValue(k);
            wiersze.Add(wiersz);
        }
        var wskazowki = TypyZListy(sql);
        var kolumny = new List<(string, TypKolumny, int)>();
        for (var k = 0; k < czytnik.FieldCount; k++)
        {
            var typ = (wskazowki.Count == czytnik.FieldCount ? wskazowki[k] : null)
                      ?? (zadeklarowane[k] is "INTEGER" or "REAL" or "TEXT" or "BLOB" ? null : Typ(zadeklarowane[k]))
                      ?? ZWartosci(wiersze.Select(w => w[k]));
            var nazwa = czytnik.GetName(k);
            kolumny.Add((nazwa.StartsWith('@') || nazwa.Contains('(') ? "" : nazwa, typ.typ, typ.skala));
        }
        return new Wynik(kolumny, wiersze, 0xC1, wiersze.Count);
    }

    private static (TypKolumny typ, int skala)? Typ(string? nazwa)
    {
        var n = (nazwa ?? "").Trim().ToLowerInvariant();
        if (n.StartsWith("bigint")) return (TypKolumny.BigInt, 0);
        // smallint and tinyint columns are reported as Int, whereas SQL Server returns them with
        // their own types.
        if (n.StartsWith("int") || n.StartsWith("smallint") || n.StartsWith("tinyint")) return (TypKolumny.Int, 0);
        if (n.StartsWith("bit")) return (TypKolumny.Bit, 0);
        if (n.StartsWith("money") || n.StartsWith("smallmoney")) return (TypKolumny.Decimal, 4);
        if (n.StartsWith("decimal") || n.StartsWith("numeric"))
        {
            var m = Regex.Match(n, @"\(\s*\d+\s*,\s*(\d+)\s*\)");
            return (TypKolumny.Decimal, m.Success ? int.Parse(m.Groups[1].Value) : 4);
        }
        if (n.StartsWith("float") || n.StartsWith("real")) return (TypKolumny.Float, 0);
        // Any declared type containing "date" (date, datetime2, smalldatetime) is reported as
        // DateTime, whereas SQL Server keeps date, datetime2 and smalldatetime as distinct types.
        if (n.Contains("date")) return (TypKolumny.DateTime, 0);
        if (n.Contains("char") || n.Contains("text")) return (TypKolumny.NVarchar, 0);
        return null;
    }

    private static (TypKolumny typ, int skala) ZWartosci(IEnumerable<object?> wartosci)
    {
        var lista = wartosci.Where(v => v is not null).ToList();
        if (lista.Count == 0 || lista.Any(v => v is string or byte[])) return (TypKolumny.NVarchar, 0);
        if (lista.Any(v => v is double)) return (TypKolumny.Float, 0);
        return lista.All(v => Convert.ToInt64(v) is >= int.MinValue and <= int.MaxValue) ? (TypKolumny.Int, 0) : (TypKolumny.BigInt, 0);
    }

    /// <summary>Typy z listy SELECT: CAST(… AS t), CONVERT(t, …), COUNT(…), literały.</summary>
    private static List<(TypKolumny typ, int skala)?> TypyZListy(string sql)
    {
        var wynik = new List<(TypKolumny, int)?>();
        var s = Regex.Replace(sql.Trim(), @"^SELECT\s+(TOP\s*\(?\s*\d+\s*\)?\s+)?(DISTINCT\s+)?", "", RegexOptions.IgnoreCase);
        if (s.Length == sql.Trim().Length) return wynik;
        var koniec = new[] { "FROM", "UNION", "WHERE", "ORDER" }.Select(k => IndeksSlowa(s, k)).Where(k => k >= 0).DefaultIfEmpty(s.Length).Min();
        foreach (var element in PodzielNaGorze(s[..koniec]))
        {
            var e = element.Trim();
            var gora = e.ToUpperInvariant();
            if (Regex.IsMatch(gora, @"^CAST\s*\("))
            {
                var otw = e.IndexOf('(');
                var wewn = e[(otw + 1)..Zamykajacy(e, otw)];
                var @as = IndeksSlowa(wewn, "AS", ostatni: true);
                wynik.Add(@as < 0 ? null : Typ(wewn[(@as + 2)..]));
            }
            else if (Regex.IsMatch(gora, @"^CONVERT\s*\(")) wynik.Add(Typ(PodzielNaGorze(e[(e.IndexOf('(') + 1)..])[0]));
            else if (Regex.IsMatch(gora, @"^COUNT\s*\(")) wynik.Add((TypKolumny.Int, 0));
            else if (Regex.IsMatch(gora, @"^-?\d+(\s|$)")) wynik.Add((TypKolumny.Int, 0));
            else if (gora.StartsWith('\'')) wynik.Add((TypKolumny.NVarchar, 0));
            else wynik.Add(null);
        }
        return wynik;
    }

    // ── Przepisywanie T-SQL na SQLite ─────────────────────────────────────────

    internal static string Przepisz(string sql)
    {
        // STUFF((SELECT 'sep' + x FROM … [ORDER BY o] FOR XML PATH('')[, TYPE])[.value(…)], 1, n, '')
        //   → (SELECT group_concat(x, 'sep' [ORDER BY o]) FROM …)
        for (Match m; (m = Regex.Match(sql, @"\bSTUFF\s*\(", RegexOptions.IgnoreCase)).Success;)
        {
            var otw = m.Index + m.Length - 1;
            var zam = Zamykajacy(sql, otw);
            var arg = PodzielNaGorze(sql[(otw + 1)..zam])[0].Trim();
            var zapytanie = arg[1..Zamykajacy(arg, 0)].Trim()[6..];
            var od = IndeksSlowa(zapytanie, "FROM");
            var plus = zapytanie.IndexOf('+');
            var separator = zapytanie[..plus].Trim();
            var wyrazenie = zapytanie[(plus + 1)..od].Trim();
            var reszta = zapytanie[od..IndeksSlowa(zapytanie, "FOR")];
            var sortuj = IndeksSlowa(reszta, "ORDER");
            var porzadek = sortuj < 0 ? "" : " " + reszta[sortuj..].Trim();
            if (sortuj >= 0) reszta = reszta[..sortuj];
            sql = sql[..m.Index] + $"(SELECT group_concat({wyrazenie}, {separator}{porzadek}) {reszta.Trim()})" + sql[(zam + 1)..];
        }
        // CONVERT(typ, x, 120) → tekst daty 'yyyy-MM-dd HH:mm:ss' obcięty do długości typu; bez stylu → CAST.
        for (Match m; (m = Regex.Match(sql, @"\bCONVERT\s*\(", RegexOptions.IgnoreCase)).Success;)
        {
            var otw = m.Index + m.Length - 1;
            var zam = Zamykajacy(sql, otw);
            var a = PodzielNaGorze(sql[(otw + 1)..zam]).Select(x => x.Trim()).ToList();
            var dl = Regex.Match(a[0], @"\((\d+)\)");
            // Any third argument is handled as style 120. SQL Server formats the value by
            // whichever style number is given.
            var nowe = a.Count > 2
                ? $"substr(strftime('%Y-%m-%d %H:%M:%S', {a[1]}), 1, {(dl.Success ? dl.Groups[1].Value : "19")})"
                : $"CAST({a[1]} AS {a[0]})";
            sql = sql[..m.Index] + nowe + sql[(zam + 1)..];
        }
        // SELECT TOP n … → SELECT … LIMIT n na końcu tego samego zapytania.
        for (Match m; (m = Regex.Match(sql, @"\bSELECT\s+TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase | RegexOptions.RightToLeft)).Success;)
        {
            var koniec = KoniecZakresu(sql, m.Index);
            sql = sql[..m.Index] + "SELECT " + sql[(m.Index + m.Length)..koniec] + $" LIMIT {m.Groups[1].Value}" + sql[koniec..];
        }
        sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
        return LaczenieTekstu(sql);
    }

    /// <summary>+ obok literału tekstowego łączy teksty: zamienia się w ||.</summary>
    private static string LaczenieTekstu(string sql)
    {
        var sb = new StringBuilder();
        var wTekscie = false;
        for (var i = 0; i < sql.Length; i++)
        {
            var c = sql[i];
            if (c == '\'') wTekscie = !wTekscie;
            // A plus sign becomes || only when a quoted literal stands next to it. SQL Server also
            // concatenates two string columns with +, which here stays numeric addition in SQLite.
            if (c == '+' && !wTekscie)
            {
                var przed = sql[..i].TrimEnd();
                var po = sql[(i + 1)..].TrimStart();
                if (przed.EndsWith('\'') || po.StartsWith('\'')) { sb.Append("||"); continue; }
            }
            sb.Append(c);
        }
        return sb.ToString();
    }

    private static int KoniecZakresu(string s, int od)
    {
        var glebokosc = 0;
        var wTekscie = false;
        for (var i = od; i < s.Length; i++)
        {
            var c = s[i];
            if (c == '\'') wTekscie = !wTekscie;
            if (wTekscie) continue;
            if (c == '(') glebokosc++;
            else if (c == ')' && --glebokosc < 0) return i;
            else if (c == ';' && glebokosc == 0) return i;
        }
        return s.Length;
    }

    private static int Zamykajacy(string s, int otwierajacy)
    {
        var koniec = KoniecZakresu(s, otwierajacy + 1);
        return koniec < s.Length ? koniec : throw new InvalidOperationException("Niezamknięty nawias w SQL.");
    }

    /// <summary>Dzieli po przecinkach poza nawiasami i tekstami.</summary>
    private static List<string> PodzielNaGorze(string s)
    {
        var czesci = new List<string>();
        int glebokosc = 0, poczatek = 0;
        var wTekscie = false;
        for (var i = 0; i < s.Length; i++)
        {
            var c = s[i];
            if (c == '\'') wTekscie = !wTekscie;
            if (wTekscie) continue;
            if (c == '(') glebokosc++;
            else if (c == ')') glebokosc--;
            else if (c == ',' && glebokosc == 0) { czesci.Add(s[poczatek..i]); poczatek = i + 1; }
        }
        czesci.Add(s[poczatek..]);
        return czesci;
    }

    /// <summary>Pozycja słowa na poziomie 0 (poza nawiasami i tekstami); -1 gdy go nie ma.</summary>
    private static int IndeksSlowa(string s, string slowo, bool ostatni = false)
    {
        var wynik = -1;
        foreach (var (pozycja, w, glebokosc) in Slowa(s))
            if (glebokosc == 0 && w.Equals(slowo, StringComparison.OrdinalIgnoreCase))
            {
                wynik = pozycja;
                if (!ostatni) break;
            }
        return wynik;
    }

    private static IEnumerable<(int pozycja, string slowo, int glebokosc)> Slowa(string s)
    {
        var glebokosc = 0;
        for (var i = 0; i < s.Length; i++)
        {
            var c = s[i];
            if (c == '\'') { i = s.IndexOf('\'', i + 1); if (i < 0) yield break; continue; }
            if (c == '[') { i = s.IndexOf(']', i + 1); if (i < 0) yield break; continue; }
            if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { i = s.IndexOf('\n', i); if (i < 0) yield break; continue; }
            if (c == '(') glebokosc++;
            else if (c == ')') glebokosc--;
            else if (char.IsLetter(c) || c is '_' or '@' or '#')
            {
                var j = i;
                while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] is '_' or '@' or '#' or '$')) j++;
                yield return (i, s[i..j], glebokosc);
                i = j - 1;
            }
            else if (char.IsDigit(c)) { while (i + 1 < s.Length && (char.IsLetterOrDigit(s[i + 1]) || s[i + 1] == '.')) i++; }
            else if (c == ';' && glebokosc == 0) yield return (i, ";", 0);
        }
    }

    /// <summary>
    /// Dzieli partię na instrukcje: nowa zaczyna się od DECLARE, IF, BEGIN, END, ELSE, INSERT,
    /// UPDATE, DELETE, SET @… i SELECT (nie po UNION/ALL) na poziomie 0, albo po średniku.
    /// END i ELSE wewnątrz CASE nie dzielą.
    /// </summary>
    private static List<string> Podziel(string sql)
    {
        var granice = new List<int> { 0 };
        var przypadki = 0;
        var poprzednie = "";
        foreach (var (pozycja, s, glebokosc) in Slowa(sql))
        {
            var w = s.ToUpperInvariant();
            if (w == "CASE") przypadki++;
            else if (w == "END" && przypadki > 0) { przypadki--; w = ""; }
            if (glebokosc == 0 && przypadki == 0)
            {
                var nowa = w switch
                {
                    ";" => false,
                    "DECLARE" or "IF" or "BEGIN" or "END" or "ELSE" or "INSERT" or "UPDATE" or "DELETE" => true,
                    "SELECT" => poprzednie is not ("UNION" or "ALL" or "EXCEPT" or "INTERSECT"),
                    "SET" => sql[(pozycja + 3)..].TrimStart().StartsWith('@'),
                    _ => false
                };
                if (w == ";") granice.Add(pozycja + 1);
                else if (nowa) granice.Add(pozycja);
            }
            poprzednie = w;
        }
        granice.Add(sql.Length);
        var instrukcje = new List<string>();
        for (var i = 0; i + 1 < granice.Count; i++)
        {
            var t = sql[granice[i]..granice[i + 1]].Trim().TrimEnd(';').Trim();
            if (t.Length > 0) instrukcje.Add(t);
        }
        return instrukcje;
    }

    private static string PierwszeSlowo(string s) => Slowa(s).Select(x => x.slowo.ToUpperInvariant()).FirstOrDefault() ?? "";

    [GeneratedRegex(@"^DECLARE\s+(@\w+)\s+(.+?)(?:\s*=\s*(.+))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex Deklaracja();

    [GeneratedRegex(@"^SET\s+(@\w+)\s*=\s*(.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex Przypisanie();
}

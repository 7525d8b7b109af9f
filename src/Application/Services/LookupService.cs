using System.Collections.Concurrent;
using System.Globalization;
using Dapper;
using Serilog;

namespace SubiektGTTools.Application.Services;

/// <summary>
/// Lookup słowników Subiekta GT — rozwiązuje nazwę / symbol / kod na Id wiersza w słowniku.
/// Cachuje wyniki per (słownik, wartość).
/// </summary>
public class LookupService : ILookupService
{
    private readonly IGtSferaService _sfera;
    /// <summary>
    /// Keys compare case-insensitively, so "pl" and "PL" share one entry. Misses are cached too,
    /// but a SQL error or a missing connection is not (see ZPamieci). A record added later is not
    /// found until WyczyscCache is called.
    /// </summary>
    private readonly ConcurrentDictionary<string, int?> _cache = new(StringComparer.OrdinalIgnoreCase);

    public LookupService(IGtSferaService sfera)
    {
        _sfera = sfera;
    }

    public void WyczyscCache() => _cache.Clear();

    public int? RozwiazKontrahenta(string symbol)
    {
        if (string.IsNullOrWhiteSpace(symbol)) return null;
        // The prefix keeps different dictionaries apart in the shared cache, for example "kh:ABC"
        // and "model:ABC".
        var klucz = "kh:" + symbol.Trim();
        // GetOrAdd may run the query more than once for the same key under concurrent calls; only
        // one result is kept.
        return ZPamieci(klucz, _ =>
            Query<int?>("SELECT TOP 1 kh_Id FROM kh__Kontrahent WHERE kh_Symbol = @v AND kh_Zablokowany = 0",
                new { v = symbol.Trim() }));
    }

    public int? RozwiazKraj(string kodOrNazwa)
    {
        if (string.IsNullOrWhiteSpace(kodOrNazwa)) return null;
        var klucz = "kraj:" + kodOrNazwa.Trim();
        return ZPamieci(klucz, _ =>
        {
            var v = kodOrNazwa.Trim();
            // A match on the code wins over a match on the name.
            var id = Query<int?>("SELECT TOP 1 krp_Id FROM sl_KrajPochodzenia WHERE krp_Kod = @v", new { v });
            if (id is not null) return id;
            return Query<int?>("SELECT TOP 1 krp_Id FROM sl_KrajPochodzenia WHERE krp_Nazwa = @v", new { v });
        });
    }

    public int? RozwiazVat(string symbolOrStawka)
    {
        if (string.IsNullOrWhiteSpace(symbolOrStawka)) return null;
        var klucz = "vat:" + symbolOrStawka.Trim();
        return ZPamieci(klucz, _ =>
        {
            var v = symbolOrStawka.Trim();
            var id = Query<int?>("SELECT TOP 1 vat_Id FROM sl_StawkaVAT WHERE vat_Symbol = @v AND vat_CzyWidoczna = 1", new { v });
            if (id is not null) return id;
            // "%" is removed and a comma becomes a dot before invariant parsing, so "23%" gives 23
            // and "5,5" gives 5.5.
            if (decimal.TryParse(v.Replace("%", "").Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out var stawka))
                return Query<int?>("SELECT TOP 1 vat_Id FROM sl_StawkaVAT WHERE vat_Stawka = @s AND vat_CzyWidoczna = 1", new { s = stawka });
            return null;
        });
    }

    public int? RozwiazRabat(string nazwaOrProcent)
    {
        if (string.IsNullOrWhiteSpace(nazwaOrProcent)) return null;
        var klucz = "rabat:" + nazwaOrProcent.Trim();
        return ZPamieci(klucz, _ =>
        {
            var v = nazwaOrProcent.Trim();
            // Najpierw po nazwie, potem po wartości procentowej ("10", "10%", "10.00")
            var id = Query<int?>("SELECT TOP 1 rt_Id FROM sl_Rabat WHERE rt_Nazwa = @v", new { v });
            if (id is not null) return id;
            if (decimal.TryParse(v.Replace("%", "").Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out var p))
                return Query<int?>("SELECT TOP 1 rt_Id FROM sl_Rabat WHERE rt_Procent = @p", new { p });
            return null;
        });
    }

    public int? RozwiazModel(string nazwa)
    {
        if (string.IsNullOrWhiteSpace(nazwa)) return null;
        var klucz = "model:" + nazwa.Trim();
        return ZPamieci(klucz, _ => Query<int?>("SELECT TOP 1 mdt_Id FROM sl_ModelTw WHERE mdt_Nazwa = @v", new { v = nazwa.Trim() }));
    }

    public int? RozwiazKodAkcyzowy(string wartosc)
    {
        if (string.IsNullOrWhiteSpace(wartosc)) return null;
        var klucz = "akcyza:" + wartosc.Trim();
        return ZPamieci(klucz, _ => Query<int?>(
            "SELECT TOP 1 slkwa_Id FROM sl_KodWyrobuAkcyzowego WHERE slkwa_Wartosc = @v AND slkwa_Aktywna = 1",
            new { v = wartosc.Trim() }));
    }

    public int? RozwiazGrupeKontrahenta(string nazwa)
    {
        if (string.IsNullOrWhiteSpace(nazwa)) return null;
        var klucz = "khgrupa:" + nazwa.Trim();
        return ZPamieci(klucz, _ => Query<int?>("SELECT TOP 1 grk_Id FROM sl_GrupaKh WHERE grk_Nazwa = @v", new { v = nazwa.Trim() }));
    }

    /// <summary>
    /// A query that throws (a SQL error or no connection) gives null to the caller, but GetOrAdd
    /// stores nothing then, so the next call asks the database again.
    /// </summary>
    private int? ZPamieci(string klucz, Func<string, int?> zapytanie)
    {
        try { return _cache.GetOrAdd(klucz, zapytanie); }
        catch { return null; }
    }

    private T? Query<T>(string sql, object param)
    {
        var conn = _sfera.Connection;
        if (conn is null) throw new InvalidOperationException("Brak połączenia z bazą");
        try { return conn.QueryFirstOrDefault<T>(sql, param); }
        catch (Exception ex) { Log.Warning(ex, "Lookup SQL error: {Sql}", sql); throw; }
    }

    /// <summary>
    /// Konwertuje kod JPK_V7 "Oznaczenie GTU" na bitmask wg enum GTU w Subiekcie:
    /// bit (1 &lt;&lt; N) dla GTU_N (N ∈ 1..13), gdzie GTU_07=128, GTU_08=256, GTU_09=512.
    /// </summary>
    public static int OznaczenieJpkVatToBitmask(string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return 0;
        var c = code.Trim().ToUpperInvariant();
        if (c == "NIE WYMAGA" || c == "0" || c == "BRAK") return 0;
        // Akceptujemy "GTU_07", "GTU07", "07", "7"
        if (c.StartsWith("GTU_")) c = c[4..];
        if (c.StartsWith("GTU")) c = c[3..];
        // Numbers outside 1..13, such as "14", give 0, the same as no marking.
        if (int.TryParse(c, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) && n >= 1 && n <= 13)
            return 1 << n;  // GTU_07 = 1<<7 = 128, GTU_08 = 256, GTU_09 = 512
        return 0;
    }
}

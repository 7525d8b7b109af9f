/*
 * Reads Subiekt GT extended-field definitions (pw_Pole rows of object type -14 and -12) and the
 * configured names of price levels and custom fields from the connection the sfera service
 * exposes. The two ZaladujDla loaders fill two cached lists that share one lock, and Wyczysc
 * empties both. Pola, PolaKontrahenci and the ZnajdzPo lookups read those lists, so they see
 * nothing until the matching loader has run. WczytajNazwyAsync caches nothing and only returns
 * what it reads. Every database method turns a missing connection or a non-cancellation error into
 * an empty result instead of throwing.
 */
using Dapper;
using Serilog;
using SubiektGTTools.Core;

namespace SubiektGTTools.Application.Services;

/// <summary>
/// Pola rozszerzone (pw_Pole) — nazwy 10 cen + 8 pól własnych z tw_Parametr.twp_Nazwa{N}
/// oraz 8 pól własnych kontrahenta z kh_ParametrG.khp_Nazwa{N}.
/// </summary>
public class ExtendedFieldsService : IExtendedFieldsService
{
    private readonly IGtSferaService _sfera;
    /// <summary>
    /// One lock guards both list fields. Writers swap in a whole new list rather than mutating the
    /// old one, so a reader never sees a half-filled list.
    /// </summary>
    private readonly object _lock = new();
    private List<ExtendedFieldDef> _pola = [];
    private List<ExtendedFieldDef> _polaKontrahenci = [];

    public ExtendedFieldsService(IGtSferaService sfera)
    {
        _sfera = sfera;
    }

    public IReadOnlyList<ExtendedFieldDef> Pola
    {
        // Returns a copy, so a later reload or Wyczysc does not change a list the caller already
        // holds.
        get { lock (_lock) return [.. _pola]; }
    }

    public IReadOnlyList<ExtendedFieldDef> PolaKontrahenci
    {
        get { lock (_lock) return [.. _polaKontrahenci]; }
    }

    public ExtendedFieldDef? ZnajdzPoPwpId(int pwpId)
    {
        // Linear search that returns null before the first load or when the id is absent. If ids
        // repeat, the first match wins.
        lock (_lock) return _pola.FirstOrDefault(p => p.PwpId == pwpId);
    }

    public ExtendedFieldDef? ZnajdzPoPwpIdKontrahenta(int pwpId)
    {
        lock (_lock) return _polaKontrahenci.FirstOrDefault(p => p.PwpId == pwpId);
    }

    public void Wyczysc()
    {
        lock (_lock)
        {
            _pola = [];
            _polaKontrahenci = [];
        }
    }

    public async Task<NazwyZBazy> WczytajNazwyAsync(CancellationToken ct = default)
    {
        var conn = _sfera.Connection;
        // A missing connection yields NazwyZBazy.Brak rather than an exception.
        if (conn is null) return NazwyZBazy.Brak;

        try
        {
            const string sqlTowar = """
                SELECT TOP 1 twp_NazwaCeny1, twp_NazwaCeny2, twp_NazwaCeny3, twp_NazwaCeny4, twp_NazwaCeny5,
                         twp_NazwaCeny6, twp_NazwaCeny7, twp_NazwaCeny8, twp_NazwaCeny9, twp_NazwaCeny10,
                         twp_Nazwa1, twp_Nazwa2, twp_Nazwa3, twp_Nazwa4, twp_Nazwa5, twp_Nazwa6, twp_Nazwa7, twp_Nazwa8
                  FROM tw_Parametr ORDER BY twp_Id
                """;
            // Dapper's untyped query returns a dynamic row, and the cast lets Zbierz look up
            // columns by name. The result is null when the table has no rows.
            var tw = (IDictionary<string, object>?)await conn.QueryFirstOrDefaultAsync(
                new CommandDefinition(sqlTowar, cancellationToken: ct));

            const string sqlKontrahent = """
                SELECT TOP 1 khp_Nazwa1, khp_Nazwa2, khp_Nazwa3, khp_Nazwa4, khp_Nazwa5, khp_Nazwa6, khp_Nazwa7, khp_Nazwa8
                  FROM kh_ParametrG
                """;
            var kh = (IDictionary<string, object>?)await conn.QueryFirstOrDefaultAsync(
                new CommandDefinition(sqlKontrahent, cancellationToken: ct));

            var ceny = Zbierz(tw, "twp_NazwaCeny", 10);
            // ceny is built once and serves both properties. PoziomyCenJawne is null when no price
            // name is set; otherwise it holds the numbered levels, e.g. names only in columns 2
            // and 5 give {2, 5}.
            var nazwy = new NazwyZBazy(
                PoziomyCen: ceny,
                PolaWlasneTowaru: Zbierz(tw, "twp_Nazwa", 8),
                PolaWlasneKontrahenta: Zbierz(kh, "khp_Nazwa", 8),
                PoziomyCenJawne: ceny.Count > 0 ? ceny.Keys.ToHashSet() : null);

            Log.Information("Nazwy z bazy: {Ceny} poziomów cen, {Tw} pól własnych towaru, {Kh} pól własnych kontrahenta",
                nazwy.PoziomyCen.Count, nazwy.PolaWlasneTowaru.Count, nazwy.PolaWlasneKontrahenta.Count);
            return nazwy;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation still propagates. Any other failure is logged and yields Brak.
            Log.Warning(ex, "Nie udało się wczytać nazw cen i pól własnych — kreator pokaże numery");
            return NazwyZBazy.Brak;
        }
    }

    /// <summary>
    /// Maps a column number to its trimmed name, skipping absent columns, non-string values such as
    /// DBNull, and blank text. For example, prefix "twp_Nazwa" with ile 8 and twp_Nazwa3 = " Kolor
    /// " gives {3: "Kolor"}. The exact key "twp_Nazwa1" does not match "twp_NazwaCeny1".
    /// </summary>
    private static Dictionary<int, string> Zbierz(IDictionary<string, object>? wiersz, string prefiks, int ile)
    {
        var wynik = new Dictionary<int, string>();
        if (wiersz is null) return wynik;
        for (var i = 1; i <= ile; i++)
        {
            if (!wiersz.TryGetValue(prefiks + i, out var wartosc)) continue;
            if (wartosc is string s && !string.IsNullOrWhiteSpace(s))
                wynik[i] = s.Trim();
        }
        return wynik;
    }

    public async Task<IReadOnlyList<ExtendedFieldDef>> ZaladujDlaTowaruAsync(CancellationToken ct = default)
    {
        var conn = _sfera.Connection;
        if (conn is null)
        {
            // Clearing here keeps definitions read over an earlier connection from outliving it.
            lock (_lock) _pola = [];
            return [];
        }

        try
        {
            // The column aliases map onto ExtendedFieldDef properties, and the rows come back
            // sorted by field name.
            var pola = (await conn.QueryAsync<ExtendedFieldDef>(new CommandDefinition(
                """
                SELECT pwp_Id AS PwpId, pwp_Pole AS Pole, pwp_Nazwa AS Nazwa, pwp_Typ AS Typ
                FROM pw_Pole
                WHERE pwp_TypObiektu = -14
                ORDER BY pwp_Nazwa
                """, cancellationToken: ct)
            )).ToList();

            // The cache is replaced only after the query has fully completed.
            lock (_lock) _pola = pola;
            Log.Information("Wczytano {N} pól rozszerzonych dla obiektu Towar", pola.Count);
            return pola;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any failure but a cancellation leaves an empty cache, so the import runs without
            // extended fields.
            Log.Warning(ex, "Nie udało się wczytać pól rozszerzonych z pw_Pole — kontynuuję bez nich");
            lock (_lock) _pola = [];
            return [];
        }
    }

    public async Task<IReadOnlyList<ExtendedFieldDef>> ZaladujDlaKontrahentaAsync(CancellationToken ct = default)
    {
        var conn = _sfera.Connection;
        if (conn is null)
        {
            // Same rule as the goods loader, applied to the contractor list.
            lock (_lock) _polaKontrahenci = [];
            return [];
        }

        try
        {
            var pola = (await conn.QueryAsync<ExtendedFieldDef>(new CommandDefinition(
                """
                SELECT pwp_Id AS PwpId, pwp_Pole AS Pole, pwp_Nazwa AS Nazwa, pwp_Typ AS Typ
                FROM pw_Pole
                WHERE pwp_TypObiektu = -12
                ORDER BY pwp_Nazwa
                """, cancellationToken: ct)
            )).ToList();

            lock (_lock) _polaKontrahenci = pola;
            Log.Information("Wczytano {N} pól rozszerzonych dla obiektu Kontrahent", pola.Count);
            return pola;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Warning(ex, "Nie udało się wczytać pól rozszerzonych kontrahenta z pw_Pole — kontynuuję bez nich");
            lock (_lock) _polaKontrahenci = [];
            return [];
        }
    }
}

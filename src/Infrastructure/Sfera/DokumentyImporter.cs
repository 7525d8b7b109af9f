/*
 * Reads documents and products from the Subiekt database with Dapper, and adds positions to an
 * existing document through the dynamic Sfera object exposed by IGtSferaService. Every public
 * method takes the connection from that service when it is called, and throws
 * InvalidOperationException when there is none. DodajPozycjeDokumentu is the write path. For each
 * ProcessedRecord it resolves the product with ZnajdzTowarId and the VAT rate with
 * ZnajdzStawkeVat, then fills prices through the two price helpers. It writes a per-record outcome
 * into WynikSukces and WynikUwagi, then saves and closes the document once.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using SubiektGTTools.Application.Services;
using SubiektGTTools.Domain.Models;
using System.Data;
using System.Globalization;

using Serilog;

namespace SubiektGTTools.Infrastructure.Sfera
{
    /// <summary>
    /// Holds no state of its own beyond the service, so both the SQL queries and the Sfera calls
    /// depend on whatever connection and Subiekt object the service has at that moment.
    /// </summary>
    public class DokumentyImporter
    {
        private readonly IGtSferaService _sferaService;

        public DokumentyImporter(IGtSferaService sferaService)
        {
            _sferaService = sferaService;
        }

        /// <summary>
        /// Returns the newest documents, sorted by issue date and then by Id, both descending. top
        /// is an int formatted into the query text. The contractor column is the type-1 address
        /// name when one exists. Otherwise it is first and last name joined by a space and trimmed,
        /// e.g. Imie 'X' with Nazwisko NULL gives 'X ' and then 'X', falling back to an empty
        /// string. Style 120 with varchar(10) keeps only yyyy-mm-dd.
        /// </summary>
        public List<DokumentInfo> OstatnieDokumenty(int top = 50)
        {
            SqlConnection? cnn = _sferaService.Connection;
            if (cnn == null)
                throw new InvalidOperationException("Brak połączenia z bazą Subiekta. Najpierw połącz się ze Sferą.");

            string sql = @$"SELECT TOP {top}
    d.dok_Id           AS Id,
    d.dok_NrPelny      AS Numer,
    CONVERT(varchar(10), d.dok_DataWyst, 120) AS DataWyst,
    ISNULL(m.mag_Nazwa, '')        AS Magazyn,
    ISNULL(a.adr_Nazwa, ISNULL(LTRIM(RTRIM(ISNULL(k.kh_Imie,'') + ' ' + ISNULL(k.kh_Nazwisko,''))), '')) AS Kontrahent,
    d.dok_Typ          AS Typ,
    d.dok_Status       AS Status
FROM dok__Dokument d
LEFT JOIN sl_Magazyn      m ON d.dok_MagId      = m.mag_Id
LEFT JOIN kh__Kontrahent  k ON d.dok_PlatnikId  = k.kh_Id
LEFT JOIN adr__Ewid       a ON a.adr_IdObiektu  = k.kh_Id AND a.adr_TypAdresu = 1
ORDER BY d.dok_DataWyst DESC, d.dok_Id DESC";
            try
            {
                // Dapper maps the aliased columns onto DokumentGt, and DoListy turns each row into
                // the list item. Errors are logged and rethrown unchanged.
                var result = cnn.Query<DokumentGt>(sql).Select(d => d.DoListy()).ToList();
                Log.Information("OstatnieDokumenty top={Top} → {Count} wyników", top, result.Count);
                return result;
            }
            catch (Exception ex) { Log.Error(ex, "OstatnieDokumenty błąd SQL"); throw; }
        }

        /// <summary>
        /// Matches the phrase as a substring of the full number, the original number, the title or
        /// the subtitle, and returns at most 50 rows in the same order as OstatnieDokumenty.
        /// </summary>
        public List<DokumentInfo> SzukajDokumentow(string fraza)
        {
            SqlConnection? cnn = _sferaService.Connection;
            if (cnn == null)
                throw new InvalidOperationException("Brak połączenia z bazą Subiekta. Najpierw połącz się ze Sferą.");

            const string sql = @"SELECT TOP 50
    d.dok_Id           AS Id,
    d.dok_NrPelny      AS Numer,
    CONVERT(varchar(10), d.dok_DataWyst, 120) AS DataWyst,
    ISNULL(m.mag_Nazwa, '')        AS Magazyn,
    ISNULL(a.adr_Nazwa, ISNULL(LTRIM(RTRIM(ISNULL(k.kh_Imie,'') + ' ' + ISNULL(k.kh_Nazwisko,''))), '')) AS Kontrahent,
    d.dok_Typ          AS Typ,
    d.dok_Status       AS Status
FROM dok__Dokument d
LEFT JOIN sl_Magazyn      m ON d.dok_MagId      = m.mag_Id
LEFT JOIN kh__Kontrahent  k ON d.dok_PlatnikId  = k.kh_Id
LEFT JOIN adr__Ewid       a ON a.adr_IdObiektu  = k.kh_Id AND a.adr_TypAdresu = 1
WHERE
       d.dok_NrPelny    LIKE @fraza
    OR d.dok_NrPelnyOryg LIKE @fraza
    OR d.dok_Tytul      LIKE @fraza
    OR d.dok_Podtytul   LIKE @fraza
ORDER BY d.dok_DataWyst DESC, d.dok_Id DESC";
            try
            {
                // Trimming happens inside the try, so a null phrase fails there, is logged and is
                // rethrown. An empty phrase becomes '%%', which matches any non-null value in
                // those columns.
                var dopasowania = "%" + fraza.Trim() + "%";
                var result = cnn.Query<DokumentGt>(sql, new { fraza = dopasowania }).Select(d => d.DoListy()).ToList();
                Log.Information("SzukajDokumentow fraza='{Fraza}' → {Count} wyników", fraza, result.Count);
                return result;
            }
            catch (Exception ex) { Log.Error(ex, "SzukajDokumentow fraza='{Fraza}' błąd SQL", fraza); throw; }
        }

        /// <summary>
        /// Normalises the input first. It drops blank entries, trims the rest and removes
        /// duplicates case-insensitively, keeping the first spelling. It then returns the entries
        /// that matched no product, in their input order. An empty list after normalising returns
        /// an empty result without touching the database.
        /// </summary>
        public List<string> ZnajdzNieistniejaceTowary(IEnumerable<string> identyfikatory, KluczImportu klucz)
        {
            SqlConnection cnn = _sferaService.Connection ?? throw new InvalidOperationException("Brak połączenia z bazą Subiekta.");
            List<string> wszystkie = identyfikatory.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (wszystkie.Count == 0) return new List<string>();
            try
            {
                HashSet<string> found = new(StringComparer.OrdinalIgnoreCase);
                // Dapper expands an IN @list into one parameter per element, so chunks of 1000
                // keep each query well below SQL Server's limit of 2100 parameters.
                foreach (string[] paczka in wszystkie.Chunk(1000))
                {
                    if (klucz == KluczImportu.ITowar)
                    {
                        // Entries that are not positive integers are left out of the query, so
                        // they never reach found and are reported as missing. For example, 'abc'
                        // or '0' goes straight to the missing list.
                        List<int> ids = paczka.Select(s => int.TryParse(s, out var n) ? n : 0).Where(n => n > 0).ToList();
                        if (ids.Count == 0) continue;
                        found.UnionWith(cnn.Query<string>("SELECT CAST(tw_Id AS varchar(20)) FROM tw__Towar WHERE tw_Id IN @liczby", new { liczby = ids }));
                    }
                    else
                    {
                        // The Kod key accepts a primary barcode, an additional barcode or a
                        // symbol. Every other key accepts a symbol or a primary barcode. These are
                        // the same columns ZnajdzTowarId searches for each key.
                        string zapytanie = klucz == KluczImportu.Kod
                            ? @"SELECT tw_PodstKodKresk FROM tw__Towar WHERE tw_PodstKodKresk IN @paczka
UNION SELECT kk_Kod FROM tw_KodKreskowy WHERE kk_Kod IN @paczka
UNION SELECT tw_Symbol FROM tw__Towar WHERE tw_Symbol IN @paczka"
                            : @"SELECT tw_Symbol FROM tw__Towar WHERE tw_Symbol IN @paczka
UNION SELECT tw_PodstKodKresk FROM tw__Towar WHERE tw_PodstKodKresk IN @paczka";
                        found.UnionWith(cnn.Query<string>(zapytanie, new { paczka }).Where(s => !string.IsNullOrEmpty(s)).Select(s => s.Trim()));
                    }
                }

                List<string> missing = wszystkie.Where(i => !found.Contains(i)).ToList();
                Log.Information("ZnajdzNieistniejaceTowary sprawdzono={Total} brakuje={Missing}",
                    wszystkie.Count, missing.Count);
                return missing;
            }
            catch (Exception ex) { Log.Error(ex, "ZnajdzNieistniejaceTowary błąd SQL"); throw; }
        }

        public void DodajPozycjeDokumentu(int dokumentId, List<ProcessedRecord> pozycje, KluczImportu klucz)
        {
            // Starts as null so that the outer catch closes the document only if WczytajDokument
            // actually returned one.
            dynamic dm = null!;
            try
            {
                // The VAT table is read once per call, and only when at least one record carries a
                // VAT text.
                List<StawkaVat> stawki = pozycje.Any(p => !string.IsNullOrWhiteSpace(p.ob_StawkaVat))
                    ? WczytajStawkiVat()
                    : new List<StawkaVat>();

                dm = ((dynamic)_sferaService.Subiekt!).SuDokumentyManager.WczytajDokument(dokumentId);
                foreach (ProcessedRecord p in pozycje)
                {
                    dynamic poz = null;
                    // Names the step in progress, so a failure note reads like 'Ilość: <error
                    // description>' and shows where the record stopped.
                    string krok = "Dodanie towaru";
                    try
                    {
                        int towarId = ZnajdzTowarId(p, klucz);
                        // Zero is the not-found value from ZnajdzTowarId. The record is marked as
                        // failed and no position is added.
                        if (towarId == 0)
                        {
                            p.WynikSukces = false;
                            p.WynikUwagi = "Nie znaleziono towaru";
                            continue;
                        }
                        poz = dm.Pozycje.Dodaj(towarId);

                        krok = "Stawka VAT";
                        // Without a VAT text, the rate the position received on creation is left
                        // alone. DBNull is checked because the dynamic VatId can return it. When
                        // ZnajdzStawkeVat finds no rate it throws, and the per-record catch
                        // removes the position.
                        object stawkaId = string.IsNullOrWhiteSpace(p.ob_StawkaVat) ? null! : poz.VatId;
                        if (stawkaId != null && stawkaId is not DBNull)
                        {
                            int biezacaId = Convert.ToInt32(stawkaId);
                            int nowaId = ZnajdzStawkeVat(stawki, p.ob_StawkaVat, biezacaId);
                            if (nowaId != biezacaId)
                                poz.VatId = nowaId;
                        }

                        krok = "Ilość";
                        // A zero in the record means the field was not given, so the quantity set
                        // by Sfera stays. The same rule applies to every amount below.
                        if (p.ob_Ilosc != 0m)
                            poz.IloscJm = p.ob_Ilosc;

                        krok = "Cena przed rabatem";
                        // The order matters: the before-discount amount is set first, then the
                        // discount percent, then the after-discount amount. The last step receives
                        // whether either of the first two was set.
                        bool przed = UstawKwotePrzedRabatem(poz, p);

                        krok = "Rabat %";
                        if (p.ob_Rabat.HasValue)
                            poz.RabatProcent = p.ob_Rabat.Value;

                        krok = "Cena po rabacie";
                        UstawKwotePoRabacie(poz, p, przed || p.ob_Rabat.HasValue);

                        krok = "Opis pozycji";
                        if (!string.IsNullOrWhiteSpace(p.ob_Opis))
                            poz.Opis = p.ob_Opis;

                        p.WynikSukces = true;
                    }
                    catch (Exception exPozycja)
                    {
                        Log.Error(exPozycja, "Błąd DodajPozycje {Symbol} ({Krok})", p.tw_Symbol, krok);
                        p.WynikSukces = false;
                        p.WynikUwagi = krok + ": " + SferaBledy.Opisz(exPozycja);
                        // A non-null poz means Dodaj succeeded, so the half-filled position is
                        // removed before the save. If the removal itself fails, that is only
                        // logged.
                        if (poz != null)
                        {
                            try { poz.Usun(); } catch (Exception ex) { Log.Warning(ex, "Nie udało się usunąć pozycji {Symbol} po błędzie", p.tw_Symbol); }
                        }
                    }
                }

                // The save runs even when some records failed, keeping the positions of the
                // records that succeeded.
                dm.Zapisz();

                dm.Zamknij();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Błąd DodajPozycjeDokumentu DokId={DokId}", dokumentId);
                // The close is best-effort, and its error is swallowed so that the original
                // exception is the one reported.
                try { if (dm != null) dm.Zamknij(); } catch { /* ignore */ }
                string szczegoly = SferaBledy.Opisz(ex);
                // Records that succeeded, or that have no note yet, get the 'not saved' message.
                // Records that already failed keep their own reason.
                foreach (ProcessedRecord p in pozycje.Where(p => p.WynikSukces || string.IsNullOrEmpty(p.WynikUwagi)))
                {
                    p.WynikSukces = false;
                    p.WynikUwagi = "Dokument nie został zapisany: " + szczegoly;
                }
                throw new InvalidOperationException(szczegoly, ex);
            }
        }

        /// <summary>
        /// Sets only the first non-zero of net price, gross price, net value and gross value, in
        /// that order, and reports whether it set one. For example, CenaNetto 0 and CenaBrutto 123
        /// sets only CenaBruttoPrzedRabatem and returns true.
        /// </summary>
        private static bool UstawKwotePrzedRabatem(dynamic poz, ProcessedRecord p)
        {
            if (p.ob_CenaNetto != 0m) { poz.CenaNettoPrzedRabatem = p.ob_CenaNetto; return true; }
            if (p.ob_CenaBrutto != 0m) { poz.CenaBruttoPrzedRabatem = p.ob_CenaBrutto; return true; }
            if (p.ob_WartoscNetto != 0m) { poz.WartoscNettoPrzedRabatem = p.ob_WartoscNetto; return true; }
            if (p.ob_WartoscBrutto != 0m) { poz.WartoscBruttoPrzedRabatem = p.ob_WartoscBrutto; return true; }
            return false;
        }

        /// <summary>
        /// Uses the same priority for the after-discount amounts. When przed is false, the chosen
        /// value is also written to the matching before-discount field. For example, only
        /// CenaNettoPoRabacie 100 sets both net fields to 100. When przed is true, only the
        /// after-discount field is written, on top of what is already set.
        /// </summary>
        private static void UstawKwotePoRabacie(dynamic poz, ProcessedRecord p, bool przed)
        {
            if (p.ob_CenaNettoPoRabacie != 0m)
            {
                if (!przed) poz.CenaNettoPrzedRabatem = p.ob_CenaNettoPoRabacie;
                poz.CenaNettoPoRabacie = p.ob_CenaNettoPoRabacie;
            }
            else if (p.ob_CenaBruttoPoRabacie != 0m)
            {
                if (!przed) poz.CenaBruttoPrzedRabatem = p.ob_CenaBruttoPoRabacie;
                poz.CenaBruttoPoRabacie = p.ob_CenaBruttoPoRabacie;
            }
            else if (p.ob_WartoscNettoPoRabacie != 0m)
            {
                if (!przed) poz.WartoscNettoPrzedRabatem = p.ob_WartoscNettoPoRabacie;
                poz.WartoscNettoPoRabacie = p.ob_WartoscNettoPoRabacie;
            }
            else if (p.ob_WartoscBruttoPoRabacie != 0m)
            {
                if (!przed) poz.WartoscBruttoPrzedRabatem = p.ob_WartoscBruttoPoRabacie;
                poz.WartoscBruttoPoRabacie = p.ob_WartoscBruttoPoRabacie;
            }
        }

        /// <summary>
        /// Returns 0 when there is no connection, the key value is empty, the key is not handled,
        /// or no row matches. With the ITowar key it only confirms that the Id exists.
        /// </summary>
        private int ZnajdzTowarId(ProcessedRecord pozycja, KluczImportu klucz)
        {
            SqlConnection? cnn = _sferaService.Connection;
            if (cnn == null) return 0;

            string wartosc = klucz switch
            {
                KluczImportu.Kod => pozycja.tw_PodstKodKresk ?? "",
                KluczImportu.ISymbol => pozycja.tw_Symbol ?? "",
                KluczImportu.ITowar => pozycja.tw_Id > 0 ? pozycja.tw_Id.ToString() : "",
                _ => ""
            };
            if (string.IsNullOrWhiteSpace(wartosc)) return 0;
            wartosc = wartosc.Trim();

            if (klucz == KluczImportu.ITowar)
            {
                if (!int.TryParse(wartosc, out int id)) return 0;
                return cnn.QueryFirstOrDefault<int>("SELECT tw_Id FROM tw__Towar WHERE tw_Id = @id", new { id });
            }

            // For the Kod key, a primary barcode outranks an additional barcode, which outranks a
            // symbol, and ties go to the lowest Id. For example, an additional barcode on product
            // 40 and a symbol on product 12 both matching gives 40, because priority 2 beats 3.
            string sql = klucz == KluczImportu.Kod
                ? @"SELECT TOP 1 TowId FROM (
    SELECT tw_Id AS TowId, 1 AS Pr FROM tw__Towar WHERE tw_PodstKodKresk = @v
    UNION ALL SELECT kk_IdTowar, 2 FROM tw_KodKreskowy WHERE kk_Kod = @v
    UNION ALL SELECT tw_Id, 3 FROM tw__Towar WHERE tw_Symbol = @v
) x ORDER BY Pr, TowId"
                : @"SELECT TOP 1 TowId FROM (
    SELECT tw_Id AS TowId, 1 AS Pr FROM tw__Towar WHERE tw_Symbol = @v
    UNION ALL SELECT tw_Id, 2 FROM tw__Towar WHERE tw_PodstKodKresk = @v
) x ORDER BY Pr, TowId";

            return cnn.QueryFirstOrDefault<int>(sql, new { v = wartosc });
        }

        /// <summary>Stawki VAT zdefiniowane w Subiekcie — ewidencyjnie to ogólna lista
        /// z flagą systemową, a nie lista stała 23/8/5/0/zw/np./oo.</summary>
        private List<StawkaVat> WczytajStawkiVat()
        {
            // Reads every rate, including hidden and foreign ones. The filtering happens in
            // ZnajdzStawkeVat.
            return _sferaService.Connection!.Query<StawkaVat>(
                @"SELECT vat_Id AS Id, vat_Nazwa AS Nazwa, vat_Stawka AS Stawka, vat_Symbol AS Symbol,
       CAST(vat_CzySystemowa AS bit) AS Systemowa, CAST(ISNULL(vat_StawkaZagraniczna, 0) AS bit) AS Zagraniczna,
       CAST(vat_CzyWidoczna AS bit) AS Widoczna, ISNULL(vat_Pozycja, 0) AS Pozycja, vat_IdPanstwo AS IdPanstwo
FROM sl_StawkaVAT").ToList();
        }

        /// <summary>
        /// One row of sl_StawkaVAT. Zagraniczna together with IdPanstwo ties a rate to a country,
        /// and that pairing drives the country preference when a rate is chosen.
        /// </summary>
        internal sealed class StawkaVat
        {
            public int Id { get; set; }
            public string? Nazwa { get; set; }
            public decimal Stawka { get; set; }
            public string? Symbol { get; set; }
            public bool Systemowa { get; set; }
            public bool Zagraniczna { get; set; }
            public bool Widoczna { get; set; }
            public int Pozycja { get; set; }
            public int? IdPanstwo { get; set; }
        }

        /// <summary>
        /// Strips spaces and a trailing %, and accepts a comma or a dot. Values between 0 and 1
        /// count as fractions, so '23 %' and '0,23' both become 23. The country context comes from
        /// the current rate: a foreign current rate looks for the same country, otherwise a
        /// domestic rate is wanted. The current rate is kept if its value matches, then symbols and
        /// names are tried, then numeric values. If nothing matches, it throws.
        /// </summary>
        internal static int ZnajdzStawkeVat(IReadOnlyList<StawkaVat> stawki, string tekst, int biezacaId)
        {
            string t = tekst.Trim().TrimEnd('%').Trim();
            StawkaVat? biezaca = stawki.FirstOrDefault(s => s.Id == biezacaId);
            int? kraj = biezaca is { Zagraniczna: true } ? biezaca.IdPanstwo : null;
            bool liczba = decimal.TryParse(t.Replace(" ", "").Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal wartosc);
            if (liczba && wartosc > 0 && wartosc < 1) wartosc *= 100;
            // True for rates of the context country when the current rate is foreign, otherwise
            // true for domestic rates. The orderings below use it to rank rates in the wanted
            // context first.
            bool Kraj(StawkaVat s) => kraj is not null ? s.Zagraniczna && s.IdPanstwo == kraj : !s.Zagraniczna;

            // Stawka już przypisana do towaru/pozycji najlepiej zachowuje zagraniczny split.
            if (liczba && biezaca is not null && biezaca.Stawka == wartosc)
                return biezaca.Id;

            // Among symbol or name matches, the order is: the wanted context, then domestic, then
            // visible, then system rates, and finally the lowest Id. Non-numeric texts such as
            // 'zw' can only be resolved here.
            StawkaVat? dopasowana = stawki
                .Where(s => string.Equals(s.Symbol?.Trim(), t, StringComparison.OrdinalIgnoreCase)
                         || string.Equals(s.Nazwa?.Trim(), t, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(Kraj)
                .ThenBy(s => s.Zagraniczna)
                .ThenByDescending(s => s.Widoczna)
                .ThenByDescending(s => s.Systemowa)
                .ThenBy(s => s.Id)
                .FirstOrDefault();
            if (dopasowana is not null) return dopasowana.Id;

            if (liczba)
            {
                // Formats the number the way simple symbols look, e.g. 23.00 becomes '23' and 5.5
                // stays '5.5'. A rate whose symbol equals that text is preferred.
                string symbol = wartosc.ToString("0.##", CultureInfo.InvariantCulture);
                StawkaVat? po = stawki
                    .Where(s => s.Widoczna && s.Stawka == wartosc && (Kraj(s) || !s.Zagraniczna))
                    .OrderByDescending(Kraj)
                    .ThenByDescending(s => string.Equals(s.Symbol?.Trim(), symbol, StringComparison.OrdinalIgnoreCase))
                    .ThenByDescending(s => s.Systemowa)
                    .ThenBy(s => s.Pozycja)
                    .ThenBy(s => s.Id)
                    .FirstOrDefault();
                if (po is not null) return po.Id;
            }

            // The error message repeats the trimmed input and lists example symbols.
            // DodajPozycjeDokumentu stores it in the record's note under the 'Stawka VAT' step.
            throw new InvalidOperationException(
                "Nieznana stawka VAT „" + tekst.Trim() + "”. Wpisz symbol stawki z Subiekta, np. 23, 8, 5, 0, zw, oo.");
        }
    }
}

/*
 * Exports goods or contractor records from a Subiekt database into CSV or XLSX files, and supplies
 * the lists of groups and records the user can pick from first. A static map links each exportable
 * field key to a SQL expression and to flags naming the joins that expression needs.
 * EksportujAsync keeps only the chosen fields that have an expression and passes them to BuildSql.
 * BuildSql ORs their join flags, builds one SELECT with each field aliased by its own key, and
 * adds the filters and chosen IDs. Dapper returns the rows as dictionaries keyed by those aliases,
 * and the CSV or XLSX writer reads them in the order the fields were chosen.
 */
using System.Text;
using ClosedXML.Excel;
using Dapper;
using Serilog;
using SubiektGTTools.Domain.Models;

namespace SubiektGTTools.Application.Services;

/// Implementacja serwisu eksportu danych z Sfery.
public class ExportDanychService : IExportDanychService
{
    /// <summary>
    /// Gives access to the database; every public method reads its Connection afresh on each call.
    /// </summary>
    private readonly IGtSferaService _sfera;

    public ExportDanychService(IGtSferaService sfera) => _sfera = sfera;

    // ------------------------------------------------------------------
    // Mapa pól Subiekta → wyrażenie SQL + wymagane złączenia
    // ------------------------------------------------------------------

    private static readonly Dictionary<string, FieldSqlInfo> FieldMap = BuildFieldMap();

    /// <summary>
    /// Builds the field map once, through the static initializer. Each entry holds a SQL
    /// expression, which may be null when the field is not exportable, plus the join flags for
    /// goods or for contractors. Goods expressions use the alias t for tw__Towar, and contractor
    /// expressions use kh for kh__Kontrahent. Those aliases must match the FROM clauses written in
    /// BuildSql.
    /// </summary>
    private static Dictionary<string, FieldSqlInfo> BuildFieldMap()
    {
        // Lookups ignore case, so "TW_SYMBOL" finds the tw_Symbol entry. The SELECT alias,
        // however, is always written from the key the caller supplied.
        var d = new Dictionary<string, FieldSqlInfo>(StringComparer.OrdinalIgnoreCase);

        // --- Towary – bezpośrednie z tw__Towar ----------------------------
        Towar("tw_Id",                                   "t.tw_Id",                               TowaryJoins.None);
        Towar("tw_Rodzaj",                               "t.tw_Rodzaj",                           TowaryJoins.None);
        Towar("tw_Symbol",                               "t.tw_Symbol",                           TowaryJoins.None);
        Towar("tw_Nazwa",                                "t.tw_Nazwa",                            TowaryJoins.None);
        Towar("tw_Opis",                                 "t.tw_Opis",                             TowaryJoins.None);
        Towar("tw_JednMiary",                            "t.tw_JednMiary",                        TowaryJoins.None);
        Towar("tw_DostSymbol",                           "t.tw_DostSymbol",                       TowaryJoins.None);
        Towar("tw_UrzNazwa",                             "t.tw_UrzNazwa",                         TowaryJoins.None);
        Towar("tw_PodstKodKresk",                        "t.tw_PodstKodKresk",                    TowaryJoins.None);
        // Concatenates all extra barcodes, ordered by kk_Id, into one string. FOR XML PATH('')
        // joins the ", "-prefixed pieces, TYPE plus .value() returns them as plain nvarchar so
        // characters such as & are not XML-escaped, and STUFF(...,1,2,'') removes the leading ",
        // ". For codes A and B, the string ", A, B" becomes "A, B". A product with no extra codes
        // gives NULL.
        Towar("tw_KodyDodatkowe",                        "STUFF((SELECT ', ' + kk2.kk_Kod FROM tw_KodKreskowy kk2 WHERE kk2.kk_IdTowar = t.tw_Id ORDER BY kk2.kk_Id FOR XML PATH(''), TYPE).value('.', 'nvarchar(max)'), 1, 2, '')", TowaryJoins.None);
        Towar("tw_StanMin",                              "t.tw_StanMin",                          TowaryJoins.None);
        // The group name comes from sl_GrupaTw, so this entry sets the GrupaTw flag, which makes
        // BuildSql emit the join that defines the grt alias.
        Towar("tw_Grupa",                                "grt.grt_Nazwa",                         TowaryJoins.GrupaTw);
        Towar("tw_Pole1",                                "t.tw_Pole1",                            TowaryJoins.None);
        Towar("tw_Pole2",                                "t.tw_Pole2",                            TowaryJoins.None);
        Towar("tw_Pole3",                                "t.tw_Pole3",                            TowaryJoins.None);
        Towar("tw_Pole4",                                "t.tw_Pole4",                            TowaryJoins.None);
        Towar("tw_Pole5",                                "t.tw_Pole5",                            TowaryJoins.None);
        Towar("tw_Pole6",                                "t.tw_Pole6",                            TowaryJoins.None);
        Towar("tw_Pole7",                                "t.tw_Pole7",                            TowaryJoins.None);
        Towar("tw_Pole8",                                "t.tw_Pole8",                            TowaryJoins.None);
        Towar("tw_Uwagi",                                "t.tw_Uwagi",                            TowaryJoins.None);
        Towar("tw_DomyslnaKategoria",                    "t.tw_DomyslnaKategoria",                TowaryJoins.None);
        Towar("tw_OplCukrowaPodlega",                    "t.tw_OplCukrowaPodlega",                TowaryJoins.None);
        Towar("tw_OplCukrowaObj",                        "t.tw_OplCukrowaObj",                    TowaryJoins.None);
        Towar("tw_OplCukrowaZawartoscCukru",             "t.tw_OplCukrowaZawartoscCukru",         TowaryJoins.None);
        Towar("tw_OplCukrowaInneSlodzace",               "t.tw_OplCukrowaInneSlodzace",           TowaryJoins.None);
        Towar("tw_OplCukrowaSok",                        "t.tw_OplCukrowaSok",                    TowaryJoins.None);
        Towar("tw_OplCukrowaKwota",                      "t.tw_OplCukrowaKwota",                  TowaryJoins.None);
        Towar("tw_OplCukrowaKofeinaPodlega",             "t.tw_OplCukrowaKofeinaPodlega",         TowaryJoins.None);
        Towar("tw_OplCukrowaKofeinaKwota",               "t.tw_OplCukrowaKofeinaKwota",           TowaryJoins.None);

        // --- Ceny (tw_Cena – sztywne kolumny tc_CenaNetto0..10) ---
        Towar("tc_CenaNetto0",  "tc.tc_CenaNetto0",  TowaryJoins.TwCena);
        // Price level 0 offers only net and gross. Levels 1 to 10 also offer profit, markup and
        // margin.
        Towar("tc_CenaBrutto0", "tc.tc_CenaBrutto0", TowaryJoins.TwCena);

        Towar("tc_CenaNetto1",  "tc.tc_CenaNetto1",  TowaryJoins.TwCena);
        Towar("tc_Zysk1",       "tc.tc_Zysk1",       TowaryJoins.TwCena);
        Towar("tc_Narzut1",     "tc.tc_Narzut1",     TowaryJoins.TwCena);
        Towar("tc_Marza1",      "tc.tc_Marza1",      TowaryJoins.TwCena);
        Towar("tc_CenaBrutto1", "tc.tc_CenaBrutto1", TowaryJoins.TwCena);

        // Adds levels 2 to 10, which is 9 levels times 5 columns, or 45 entries. Every one uses
        // the tc alias and therefore needs the TwCena join.
        for (int i = 2; i <= 10; i++)
        {
            Towar($"tc_CenaNetto{i}",  $"tc.tc_CenaNetto{i}",  TowaryJoins.TwCena);
            Towar($"tc_Zysk{i}",       $"tc.tc_Zysk{i}",       TowaryJoins.TwCena);
            Towar($"tc_Narzut{i}",     $"tc.tc_Narzut{i}",     TowaryJoins.TwCena);
            Towar($"tc_Marza{i}",      $"tc.tc_Marza{i}",      TowaryJoins.TwCena);
            Towar($"tc_CenaBrutto{i}", $"tc.tc_CenaBrutto{i}", TowaryJoins.TwCena);
        }

        // --- Jednostki (uproszczone – bez przeliczników) ------------------
        Towar("tw_SprzedazJm",          "t.tw_JednMiarySprz", TowaryJoins.None);
        // A null expression registers the key but marks it as not exportable. ObslugujePole
        // returns false for it, and EksportujAsync drops it before building SQL.
        Towar("tw_SprzedazJmPrzelicznik", null,               TowaryJoins.None);
        Towar("tw_ZakupJm",             "t.tw_JednMiaryZak",  TowaryJoins.None);
        Towar("tw_ZakupJmPrzelicznik",  null,                 TowaryJoins.None);

        // --- Cechy (agregacja do jednej kolumny) ------------------------
        Towar("tw_Cechy",               "(SELECT STUFF((SELECT ', ' + sc2.ctw_Nazwa FROM tw_CechaTw ct2 JOIN sl_CechaTw sc2 ON ct2.cht_IdCecha = sc2.ctw_Id WHERE ct2.cht_IdTowar = t.tw_Id FOR XML PATH(''), TYPE).value('.', 'nvarchar(max)'), 1, 2, ''))", TowaryJoins.None);

        // --- Zdjecie (BINARY – pomijamy) ------------------------------
        Towar("tw_ZdjecieGlowne",       null,                 TowaryJoins.None);

        Towar("tw_WWW",                 "t.tw_WWW",           TowaryJoins.None);
        Towar("tw_Charakterystyka",     "t.tw_Charakter",     TowaryJoins.None);
        // This uses the same expression and join as SprzedazVatSymbol. When both are chosen, the
        // VatSp flag is ORed once, so only one vsp join is emitted.
        Towar("tw_Vat",                 "vsp.vat_Symbol",     TowaryJoins.VatSp);
        // Outputs 1 when the stored tw_Zablokowany is 0 and outputs 0 for any other value,
        // including NULL.
        Towar("tw_Zablokowany",         "CASE WHEN t.tw_Zablokowany = 0 THEN 1 ELSE 0 END", TowaryJoins.None);
        Towar("tw_CenaOtwarta",         "t.tw_CenaOtwarta",   TowaryJoins.None);
        Towar("tw_SerwisAukcyjny",      "t.tw_SerwisAukcyjny", TowaryJoins.None);
        Towar("tw_SklepInternet",       "t.tw_SklepInternet", TowaryJoins.None);
        Towar("tw_SprzedazMobilna",     "t.tw_SprzedazMobilna", TowaryJoins.None);
        Towar("tw_KontrolaTW",          "t.tw_KontrolaTW",    TowaryJoins.None);
        Towar("tw_MechanizmPodzielonejPlatnosci", "t.tw_MechanizmPodzielonejPlatnosci", TowaryJoins.None);
        Towar("tw_OdwrotneObciazenie",  "t.tw_OdwrotneObciazenie", TowaryJoins.None);
        Towar("tw_ObrotMarza",          "t.tw_ObrotMarza",    TowaryJoins.None);
        Towar("tw_Akcyza",              "t.tw_Akcyza",        TowaryJoins.None);
        Towar("tw_AkcyzaZaznacz",       "t.tw_AkcyzaZaznacz", TowaryJoins.None);
        Towar("tw_PrzezWartosc",        "t.tw_PrzezWartosc",  TowaryJoins.None);
        Towar("tw_JakPrzySp",           "t.tw_JakPrzySp",     TowaryJoins.None);
        Towar("tw_WagaEtykiet",         "t.tw_WagaEtykiet",   TowaryJoins.None);
        Towar("tw_CzasDostawy",         "t.tw_CzasDostawy",   TowaryJoins.None);
        Towar("tw_DniWaznosc",          "t.tw_DniWaznosc",    TowaryJoins.None);
        Towar("tw_PLU",                 "t.tw_PLU",           TowaryJoins.None);
        Towar("tw_AkcyzaKwota",         "t.tw_AkcyzaKwota",   TowaryJoins.None);
        Towar("tw_Masa",                "t.tw_Masa",          TowaryJoins.None);
        Towar("tw_MasaNetto",           "t.tw_MasaNetto",     TowaryJoins.None);
        Towar("tw_Objetosc",            "t.tw_Objetosc",      TowaryJoins.None);
        Towar("tw_PKWiU",               "t.tw_PKWiU",         TowaryJoins.None);
        Towar("tw_SWW",                 "t.tw_SWW",           TowaryJoins.None);
        Towar("tw_KodTowaru",           "t.tw_KodTowaru",     TowaryJoins.None);
        Towar("tw_JednStanMin",         "t.tw_JednStanMin",   TowaryJoins.None);

        // --- Producent / Dostawca (kh__Kontrahent) -------------------------
        Towar("ProducentSymbol",        "kprod.kh_Symbol",    TowaryJoins.Producent);
        // Producer and supplier both read kh__Kontrahent, but under different aliases (kprod and
        // kdost), so both joins can appear in one query without clashing.
        Towar("DostawcaSymbol",         "kdost.kh_Symbol",    TowaryJoins.Dostawca);
        Towar("FunduszSymbol",          null,                  TowaryJoins.None);
        Towar("KrajPochodzeniaKod",     null,                  TowaryJoins.None);
        Towar("SprzedazVatSymbol",      "vsp.vat_Symbol",      TowaryJoins.VatSp);
        Towar("ZakupVatSymbol",         "vzak.vat_Symbol",     TowaryJoins.VatZak);
        Towar("RabatNazwa",             "rab.rt_Nazwa",        TowaryJoins.Rabat);
        Towar("ModelNazwa",             null,                  TowaryJoins.None);
        Towar("KodWyrobuAkcyzowegoWartosc", null,              TowaryJoins.None);
        Towar("FlagaNazwa",             null,                  TowaryJoins.None);
        Towar("FlagaKomentarz",         null,                  TowaryJoins.None);
        Towar("OznaczenieJpkVat",       "t.tw_GrupaJpkVat",    TowaryJoins.None);

        // --- Kontrahenci ----------------------------------------------
        Kontrah("adr_Nazwa",           "a1.adr_Nazwa",             KontrahenciJoins.AdrMain);
        // Fields read through the a1 alias need the AdrMain flag. Fields taken straight from kh,
        // such as REGON and e-mail, need no join at all.
        Kontrah("adr_Nip",             "a1.adr_NIP",                KontrahenciJoins.AdrMain);
        Kontrah("adr_Regon",           "kh.kh_REGON",               KontrahenciJoins.None);
        Kontrah("adr_Telefon",         "a1.adr_Telefon",             KontrahenciJoins.AdrMain);
        Kontrah("adr_Email",           "kh.kh_EMail",               KontrahenciJoins.None);
        // The province is reached through the main address, so this entry carries both AdrMain and
        // Woj. The woj join's ON clause refers to a1, so the a1 join has to be present too.
        Kontrah("adr_Wojewodztwo",     "woj.woj_Nazwa",             KontrahenciJoins.AdrMain | KontrahenciJoins.Woj);
        Kontrah("adr_Miejscowosc",     "a1.adr_Miejscowosc",        KontrahenciJoins.AdrMain);
        Kontrah("adr_Ulica",           "a1.adr_Ulica",              KontrahenciJoins.AdrMain);
        Kontrah("adr_formaplatnosci",  "fp.fp_Nazwa",               KontrahenciJoins.FormaP);
        // The payment term is cast to varchar(10), so the field always comes back as text, for
        // example "14", rather than as a number.
        Kontrah("adr_terminplatnosci", "CAST(fp.fp_Termin AS varchar(10))", KontrahenciJoins.FormaP);
        Kontrah("adr_rachunek_nazwa",  "rb.rb_Nazwa",               KontrahenciJoins.Rachunek);
        Kontrah("adr_rachunek_numer",  "rb.rb_Numer",               KontrahenciJoins.Rachunek);
        Kontrah("adr_Symbol",          "kh.kh_Symbol",              KontrahenciJoins.None);
        Kontrah("adr_Imie",            "kh.kh_Imie",                KontrahenciJoins.None);
        Kontrah("adr_Nazwisko",        "kh.kh_Nazwisko",            KontrahenciJoins.None);
        Kontrah("adr_PESEL",           "kh.kh_PESEL",               KontrahenciJoins.None);
        Kontrah("adr_KodPocztowy",     "a1.adr_Kod",                KontrahenciJoins.AdrMain);
        Kontrah("adr_NrDomu",          "a1.adr_NrDomu",             KontrahenciJoins.AdrMain);
        Kontrah("adr_NrLokalu",        "a1.adr_NrLokalu",           KontrahenciJoins.AdrMain);
        Kontrah("adr_NazwaPelna",      "a1.adr_NazwaPelna",         KontrahenciJoins.AdrMain);
        Kontrah("knt_WWW",             "kh.kh_WWW",                 KontrahenciJoins.None);
        Kontrah("knt_Uwagi",           "kh.kh_Uwagi",               KontrahenciJoins.None);
        Kontrah("knt_Lokalizacja",     "kh.kh_Lokalizacja",         KontrahenciJoins.None);
        Kontrah("knt_GaduGadu",        "kh.kh_GaduGadu",            KontrahenciJoins.None);
        Kontrah("knt_Skype",           "kh.kh_Skype",               KontrahenciJoins.None);
        // Returns 1 for a contractor whose kh_Zablokowany is 0, and 0 for any other value.
        Kontrah("knt_Aktywny",         "CASE WHEN kh.kh_Zablokowany = 0 THEN 1 ELSE 0 END", KontrahenciJoins.None);
        Kontrah("knt_CzynnyPodatnikVAT","kh.kh_CzynnyPodatnikVAT", KontrahenciJoins.None);
        Kontrah("knt_Potencjalny",     "kh.kh_Potencjalny",         KontrahenciJoins.None);
        Kontrah("knt_OdbiorcaDetaliczny","kh.kh_OdbDet",            KontrahenciJoins.None);
        Kontrah("knt_MetodaKasowa",    "kh.kh_MetodaKasowa",        KontrahenciJoins.None);
        Kontrah("knt_Typ",             "kh.kh_Rodzaj",              KontrahenciJoins.None);
        Kontrah("knt_GrupaNazwa",      "grp.grk_Nazwa",             KontrahenciJoins.GrupaKh);
        Kontrah("knt_Pole1",           "kh.kh_Pole1",               KontrahenciJoins.None);
        Kontrah("knt_Pole2",           "kh.kh_Pole2",               KontrahenciJoins.None);
        Kontrah("knt_Pole3",           "kh.kh_Pole3",               KontrahenciJoins.None);
        Kontrah("knt_Pole4",           "kh.kh_Pole4",               KontrahenciJoins.None);
        Kontrah("knt_Pole5",           "kh.kh_Pole5",               KontrahenciJoins.None);
        Kontrah("knt_Pole6",           "kh.kh_Pole6",               KontrahenciJoins.None);
        Kontrah("knt_Pole7",           "kh.kh_Pole7",               KontrahenciJoins.None);
        Kontrah("knt_Pole8",           "kh.kh_Pole8",               KontrahenciJoins.None);
        // The a11 fields read the address row with adr_TypAdresu = 11, joined separately from the
        // type 1 main address held in a1.
        Kontrah("knt_AdrDostNazwa",    "a11.adr_Nazwa",             KontrahenciJoins.AdrDost);
        Kontrah("knt_AdrDostMiejscowosc","a11.adr_Miejscowosc",     KontrahenciJoins.AdrDost);
        Kontrah("knt_AdrDostUlica",    "a11.adr_Ulica",             KontrahenciJoins.AdrDost);
        Kontrah("knt_AdrDostKodPocztowy","a11.adr_Kod",             KontrahenciJoins.AdrDost);
        Kontrah("knt_AdrDostNrDomu",   "a11.adr_NrDomu",            KontrahenciJoins.AdrDost);
        Kontrah("knt_AdrDostNrLokalu", "a11.adr_NrLokalu",          KontrahenciJoins.AdrDost);
        Kontrah("knt_CrmZgodaEmail",   "kh.kh_ZgodaEMail",          KontrahenciJoins.None);
        Kontrah("knt_CrmZgodaMarketing","kh.kh_ZgodaMark",          KontrahenciJoins.None);
        Kontrah("knt_CrmZgodaOsobowe", "kh.kh_ZgodaDO",            KontrahenciJoins.None);
        Kontrah("knt_FlagaNazwa",      null,                        KontrahenciJoins.None);
        Kontrah("knt_FlagaKomentarz",  null,                        KontrahenciJoins.None);

        // The local helper functions declared below are still in scope here. Each one writes by
        // indexer, so registering the same key twice keeps the later entry instead of throwing.
        return d;

        // helpers
        void Towar(string pole, string? sql, TowaryJoins tj = TowaryJoins.None)
            => d[pole] = new FieldSqlInfo(sql, tj, KontrahenciJoins.None);
        // Each helper fills in only its own kind of join flags and sets the other kind to None.
        // Goods fields therefore never add contractor joins, and contractor fields never add goods
        // joins.
        void Kontrah(string pole, string? sql, KontrahenciJoins kj = KontrahenciJoins.None)
            => d[pole] = new FieldSqlInfo(sql, TowaryJoins.None, kj);
    }

    /// Sprawdza czy dane pole jest eksportowalne.
    public bool ObslugujePole(string pole) => FieldMap.TryGetValue(pole, out var info) && info.SqlExpr != null;

    // ------------------------------------------------------------------
    // Grupy
    // ------------------------------------------------------------------

    public async Task<IList<GrupaItem>> PobierzGrupyAsync(TypImportu typ, CancellationToken ct = default)
    {
        // When there is no connection, the method returns an empty list instead of throwing.
        var conn = _sfera.Connection;
        if (conn == null) return new List<GrupaItem>();

        // The query is chosen by type. Any type other than Towary reads contractor groups. Both
        // queries alias their columns to Id and Nazwa so Dapper can map them onto GrupaItem.
        var sql = typ == TypImportu.Towary
            ? "SELECT grt_Id AS Id, grt_Nazwa AS Nazwa FROM sl_GrupaTw ORDER BY grt_Nazwa"
            : "SELECT grk_Id AS Id, grk_Nazwa AS Nazwa FROM sl_GrupaKh ORDER BY grk_Nazwa";

        // AsList materializes the Dapper result into a list the method can return.
        return (await conn.QueryAsync<GrupaItem>(sql)).AsList();
    }

    // ------------------------------------------------------------------
    // Rekordy do wyboru
    // ------------------------------------------------------------------

    public async Task<IList<EksportRekordVM>> PobierzRekordyAsync(
        TypImportu typ,
        ExportDbFilters filtry,
        CancellationToken ct = default)
    {
        // As with the groups, a missing connection produces an empty list.
        var conn = _sfera.Connection;
        if (conn == null) return new List<EksportRekordVM>();

        // A blank or whitespace-only filter becomes null, which switches off that condition in the
        // SQL below. Any other value is wrapped for substring matching, so "AB" becomes "%AB%". A
        // % or _ the user types in stays active as a LIKE wildcard.
        string? skuLike  = string.IsNullOrWhiteSpace(filtry.Sku)      ? null : $"%{filtry.Sku}%";
        string? eanLike  = string.IsNullOrWhiteSpace(filtry.EanNip)   ? null : $"%{filtry.EanNip}%";
        string? nazwaLike= string.IsNullOrWhiteSpace(filtry.Nazwa)    ? null : $"%{filtry.Nazwa}%";

        string sql;
        object p;

        if (typ == TypImportu.Towary)
        {
            // Lists at most 2000 non-deleted goods, ordered by symbol. Each "@x IS NULL OR ..."
            // clause applies its condition only when the matching parameter is non-null. The EAN
            // filter matches only the primary barcode.
            sql = """
                SELECT TOP 2000 t.tw_Id AS Id, t.tw_Symbol AS Symbol, t.tw_Nazwa AS Nazwa
                FROM tw__Towar t
                WHERE t.tw_Usuniety = 0
                  AND (@status IS NULL OR t.tw_Zablokowany = @status)
                  AND (@rodzaj IS NULL OR t.tw_Rodzaj = @rodzaj)
                  AND (@grupaId IS NULL OR t.tw_IdGrupa = @grupaId)
                  AND (@sku   IS NULL OR t.tw_Symbol LIKE @sku)
                  AND (@ean   IS NULL OR t.tw_PodstKodKresk LIKE @ean)
                  AND (@nazwa IS NULL OR t.tw_Nazwa LIKE @nazwa)
                ORDER BY t.tw_Symbol
                """;
            // Dapper turns each property of this anonymous object into a SQL parameter of the same
            // name. The property names must therefore match @status, @rodzaj, @grupaId, @sku, @ean
            // and @nazwa exactly.
            p = new
            {
                status = filtry.Status,
                rodzaj = filtry.Rodzaj,
                grupaId = filtry.GrupaId,
                sku   = skuLike,
                ean   = eanLike,
                nazwa = nazwaLike
            };
        }
        else
        {
            // Lists at most 2000 contractors that are not one-off, each joined to its type 1
            // address. The LEFT JOIN keeps contractors that have no address, and ISNULL then shows
            // their symbol as the name. When a NIP or name filter is set, rows without an address
            // drop out, because a NULL column never matches LIKE.
            sql = """
                SELECT TOP 2000 kh.kh_Id AS Id, kh.kh_Symbol AS Symbol,
                       ISNULL(a.adr_Nazwa, kh.kh_Symbol) AS Nazwa
                FROM kh__Kontrahent kh
                LEFT JOIN adr__Ewid a ON a.adr_IdObiektu = kh.kh_Id AND a.adr_TypAdresu = 1
                WHERE kh.kh_Jednorazowy = 0
                  AND (@status IS NULL OR kh.kh_Zablokowany = @status)
                  AND (@rodzaj IS NULL OR kh.kh_Rodzaj = @rodzaj)
                  AND (@grupaId IS NULL OR kh.kh_IdGrupa = @grupaId)
                  AND (@sku   IS NULL OR kh.kh_Symbol LIKE @sku)
                  AND (@ean   IS NULL OR a.adr_NIP LIKE @ean)
                  AND (@nazwa IS NULL OR a.adr_Nazwa LIKE @nazwa)
                ORDER BY kh.kh_Symbol
                """;
            p = new
            {
                status = filtry.Status,
                rodzaj = filtry.Rodzaj,
                grupaId = filtry.GrupaId,
                sku   = skuLike,
                ean   = eanLike,
                nazwa = nazwaLike
            };
        }

        // Both query branches share this single execution, so each branch must assign both sql and
        // p.
        return (await conn.QueryAsync<EksportRekordVM>(sql, p)).AsList();
    }

    // ------------------------------------------------------------------
    // Eksport
    // ------------------------------------------------------------------

    public async Task EksportujAsync(
        TypImportu typ,
        IList<SubiektField> wybranePola,
        string sciezka,
        ExportFormat format,
        ExportDbFilters? filtry = null,
        IList<int>? selectedIds = null,
        CancellationToken ct = default)
    {
        // Unlike the list methods, export fails loudly when there is no connection.
        var conn = _sfera.Connection;
        if (conn == null)
            throw new InvalidOperationException("Brak połączenia ze Sferą.");

        // Wyznacz eksportowalne pola
        var exportable = wybranePola
            .Where(f => FieldMap.TryGetValue(f.Pole, out var info) && info.SqlExpr != null)
            .ToList();

        // This holds only the chosen fields that exist in FieldMap and have a non-null expression,
        // kept in the caller's order. When all of them are filtered out, the method throws before
        // any SQL is run.
        if (exportable.Count == 0)
            throw new InvalidOperationException("Żadne z wybranych pól nie jest eksportowalne.");

        // Because every field that reaches BuildSql is known to be in FieldMap, the FieldMap
        // indexer inside BuildSql cannot miss.
        var (sql, parameters) = BuildSql(typ, exportable, filtry, selectedIds);

        // The complete SQL text is written to the log before it is run.
        Log.Information("ExportDanych SQL ({Typ}): {Sql}", typ, sql);

        // The non-generic Dapper QueryAsync returns one dynamic row per record, and each row
        // implements IDictionary<string, object>. Casting lets the writers look values up by the
        // field key used as the column alias.
        var rows = (await conn.QueryAsync(sql, parameters))
            .Cast<IDictionary<string, object?>>()
            .ToList();

        // Any format other than Csv produces an XLSX file.
        if (format == ExportFormat.Csv)
            WypiszCsv(sciezka, exportable, rows);
        else
            WypiszXlsx(sciezka, exportable, rows);
    }

    /// Buduje finalny SQL i parametry dla eksportu.
    private (string sql, object? parameters) BuildSql(
        TypImportu typ,
        List<SubiektField> pola,
        ExportDbFilters? filtry,
        IList<int>? selectedIds)
    {
        // Collects the SQL text line by line. Nothing is executed here.
        var sb = new StringBuilder();

        // Agreguj wymagane złączenia
        TowaryJoins  towJoins = TowaryJoins.None;
        KontrahenciJoins khJoins = KontrahenciJoins.None;

        // ORs the join flags of every chosen field, so each join is emitted at most once however
        // many fields need it. For example, tc_CenaNetto1 and tc_Marza3 together yield a single
        // TwCena join.
        foreach (var po in pola)
        {
            if (FieldMap.TryGetValue(po.Pole, out var info))
            {
                towJoins = towJoins | info.TJoins;
                khJoins  = khJoins  | info.KJoins;
            }
        }

        // Any type other than Towary builds the contractor query.
        if (typ == TypImportu.Towary)
        {
            // ---- SELECT list ----------------------------------------
            sb.AppendLine("SELECT");
            // Writes one "expression AS [key]" line per field and puts a comma after every line
            // except the last. The fields tw_Symbol and tc_CenaNetto1 give "t.tw_Symbol AS
            // [tw_Symbol]," followed by "tc.tc_CenaNetto1 AS [tc_CenaNetto1]".
            for (int i = 0; i < pola.Count; i++)
            {
                var info = FieldMap[pola[i].Pole];
                sb.Append($"  {info.SqlExpr} AS [{pola[i].Pole}]");
                sb.AppendLine(i < pola.Count - 1 ? "," : "");
            }

            // ---- FROM / JOIN -----------------------------------------
            sb.AppendLine("FROM tw__Towar t");
            // Each join is added only when its flag is set. All of them are LEFT JOINs, so a
            // product missing the related row is still exported, with NULL in those columns.
            if ((towJoins & TowaryJoins.TwCena)    != 0) sb.AppendLine("LEFT JOIN tw_Cena tc ON tc.tc_IdTowar = t.tw_Id");
            if ((towJoins & TowaryJoins.GrupaTw)   != 0) sb.AppendLine("LEFT JOIN sl_GrupaTw grt ON grt.grt_Id = t.tw_IdGrupa");
            if ((towJoins & TowaryJoins.VatSp)     != 0) sb.AppendLine("LEFT JOIN sl_StawkaVAT vsp ON vsp.vat_Id = t.tw_IdVatSp");
            if ((towJoins & TowaryJoins.VatZak)    != 0) sb.AppendLine("LEFT JOIN sl_StawkaVAT vzak ON vzak.vat_Id = t.tw_IdVatZak");
            if ((towJoins & TowaryJoins.Rabat)     != 0) sb.AppendLine("LEFT JOIN sl_Rabat rab ON rab.rt_id = t.tw_IdRabat");
            if ((towJoins & TowaryJoins.Producent) != 0) sb.AppendLine("LEFT JOIN kh__Kontrahent kprod ON kprod.kh_Id = t.tw_IdProducenta");
            if ((towJoins & TowaryJoins.Dostawca)  != 0) sb.AppendLine("LEFT JOIN kh__Kontrahent kdost ON kdost.kh_Id = t.tw_IdPodstDostawca");

            // ---- WHERE ----------------------------------------------
            sb.AppendLine("WHERE t.tw_Usuniety = 0");

            // Filter values are written straight into the SQL text, which is why BuildSql returns
            // no parameter object. Only Status, Rodzaj and GrupaId are applied here; the text
            // filters used by PobierzRekordyAsync play no part in export.
            if (filtry != null)
            {
                if (filtry.Status.HasValue)     sb.AppendLine($"  AND t.tw_Zablokowany = {filtry.Status.Value}");
                if (filtry.Rodzaj.HasValue)     sb.AppendLine($"  AND t.tw_Rodzaj = {filtry.Rodzaj.Value}");
                if (filtry.GrupaId.HasValue)    sb.AppendLine($"  AND t.tw_IdGrupa = {filtry.GrupaId.Value}");
            }

            // Selected IDs narrow the result on top of the filters: for example, [5, 7, 9] becomes
            // "IN (5,7,9)". A null or empty list adds no condition, so every row that matches the
            // filters is exported. Unlike the record list, export has no TOP limit.
            if (selectedIds != null && selectedIds.Count > 0)
                sb.AppendLine($"  AND t.tw_Id IN ({string.Join(",", selectedIds)})");

            // The export is ordered by symbol, the same order the selection list uses.
            sb.AppendLine("ORDER BY t.tw_Symbol");
        }
        else
        {
            // ---- SELECT list ----------------------------------------
            sb.AppendLine("SELECT");
            for (int i = 0; i < pola.Count; i++)
            {
                var info = FieldMap[pola[i].Pole];
                sb.Append($"  {info.SqlExpr} AS [{pola[i].Pole}]");
                sb.AppendLine(i < pola.Count - 1 ? "," : "");
            }

            // ---- FROM / JOIN -----------------------------------------
            sb.AppendLine("FROM kh__Kontrahent kh");
            // The a1 join is written before the woj join further down, because the woj join's ON
            // clause refers to a1.
            if ((khJoins & KontrahenciJoins.AdrMain) != 0) sb.AppendLine("LEFT JOIN adr__Ewid a1 ON a1.adr_IdObiektu = kh.kh_Id AND a1.adr_TypAdresu = 1");
            if ((khJoins & KontrahenciJoins.AdrDost) != 0) sb.AppendLine("LEFT JOIN adr__Ewid a11 ON a11.adr_IdObiektu = kh.kh_Id AND a11.adr_TypAdresu = 11");
            if ((khJoins & KontrahenciJoins.GrupaKh) != 0) sb.AppendLine("LEFT JOIN sl_GrupaKh grp ON grp.grk_Id = kh.kh_IdGrupa");
            // Joins the province through the main address's adr_IdWojewodztwo. Only the
            // adr_Wojewodztwo field sets this flag, and it sets AdrMain along with it.
            if ((khJoins & KontrahenciJoins.Woj)     != 0) sb.AppendLine("LEFT JOIN sl_Wojewodztwo woj ON woj.woj_Id = a1.adr_IdWojewodztwo");
            if ((khJoins & KontrahenciJoins.FormaP)  != 0) sb.AppendLine("LEFT JOIN sl_FormaPlatnosci fp ON fp.fp_Id = kh.kh_IdFormaP");
            if ((khJoins & KontrahenciJoins.Rachunek)!= 0) sb.AppendLine("LEFT JOIN rb__RachBankowy rb ON rb.rb_Id = kh.kh_DomyslnyRachBankowyId");

            // ---- WHERE ----------------------------------------------
            sb.AppendLine("WHERE kh.kh_Jednorazowy = 0");

            // As in the goods branch, these filter values are inlined into the SQL as literals.
            if (filtry != null)
            {
                if (filtry.Status.HasValue)  sb.AppendLine($"  AND kh.kh_Zablokowany = {filtry.Status.Value}");
                if (filtry.Rodzaj.HasValue) sb.AppendLine($"  AND kh.kh_Rodzaj = {filtry.Rodzaj.Value}");
                if (filtry.GrupaId.HasValue) sb.AppendLine($"  AND kh.kh_IdGrupa = {filtry.GrupaId.Value}");
            }

            // Builds the same kind of IN list as the goods branch, this time applied to kh_Id.
            if (selectedIds != null && selectedIds.Count > 0)
                sb.AppendLine($"  AND kh.kh_Id IN ({string.Join(",", selectedIds)})");

            sb.AppendLine("ORDER BY kh.kh_Symbol");
        }

        // The parameter object is always null, because every value is already inlined into the SQL
        // text.
        return (sb.ToString(), null);
    }

    // ------------------------------------------------------------------
    // Zapis CSV
    // ------------------------------------------------------------------

    private static void WypiszCsv(string sciezka, List<SubiektField> pola,
        List<IDictionary<string, object?>> rows)
    {
        // The file is overwritten, not appended to. UTF8Encoding(true) writes a byte order mark so
        // that spreadsheet programs recognize the file as UTF-8. The header row uses each field's
        // display name, while the values are looked up by its key.
        using var sw = new StreamWriter(sciezka, append: false, encoding: new UTF8Encoding(true));

        // Nagłówek
        sw.WriteLine(string.Join(",", pola.Select(f => CsvEscape(f.Nazwa))));

        // Every row gets one value per chosen field, in the same order as the header, so the
        // columns stay aligned.
        foreach (var row in rows)
        {
            var vals = pola.Select(f =>
            {
                // When the key is missing from the row, raw stays null, and FormatValue turns that
                // into an empty cell.
                row.TryGetValue(f.Pole, out var raw);
                return CsvEscape(FormatValue(raw));
            });
            sw.WriteLine(string.Join(",", vals));
        }
    }

    // ------------------------------------------------------------------
    // Zapis XLSX
    // ------------------------------------------------------------------

    private static void WypiszXlsx(string sciezka, List<SubiektField> pola,
        List<IDictionary<string, object?>> rows)
    {
        // The workbook is disposed when the method exits, after it has been saved. All data goes
        // onto a single sheet named "Eksport".
        using var wb = new XLWorkbook();
        var ws = wb.AddWorksheet("Eksport");

        // Nagłówki
        for (int i = 0; i < pola.Count; i++)
        {
            // ClosedXML uses 1-based indexing, so the headers go in row 1 starting at column 1,
            // and data rows start at row 2.
            var cell = ws.Cell(1, i + 1);
            cell.Value = pola[i].Nazwa;
            cell.Style.Font.Bold = true;
        }

        // Dane
        for (int r = 0; r < rows.Count; r++)
        {
            // Data row r goes into sheet row r + 2, just below the header. For example, the first
            // record lands in row 2.
            var row = rows[r];
            for (int c = 0; c < pola.Count; c++)
            {
                row.TryGetValue(pola[c].Pole, out var raw);
                SetCellValue(ws.Cell(r + 2, c + 1), raw);
            }
        }

        // Column widths are fitted to their contents after all cells are filled, so the data is
        // included in the measurement.
        ws.Columns().AdjustToContents();
        wb.SaveAs(sciezka);
    }

    /// <summary>
    /// Writes numbers, booleans and dates as typed cell values, so the spreadsheet keeps them
    /// numeric or date-valued instead of storing them as text.
    /// </summary>
    private static void SetCellValue(IXLCell cell, object? val)
    {
        // Dapper can return either null or DBNull for a database NULL, and both become an empty
        // cell.
        if (val == null || val is DBNull)
        {
            cell.Value = Blank.Value;
            return;
        }

        // Each case assigns the unboxed value. Types not listed, such as short, byte or string,
        // fall through to text.
        switch (val)
        {
            case decimal d:  cell.Value = d;  break;
            case double dbl: cell.Value = dbl; break;
            case float flt:  cell.Value = flt; break;
            case int i:      cell.Value = i;   break;
            case long l:     cell.Value = l;   break;
            case bool b:     cell.Value = b;   break;
            case DateTime dt: cell.Value = dt; break;
            // Text comes from the value's own ToString, so how it reads depends on that type and
            // on the current culture.
            default:         cell.Value = val.ToString(); break;
        }
    }

    // ------------------------------------------------------------------
    // Utilki
    // ------------------------------------------------------------------

    private static string FormatValue(object? val)
    {
        // Turns one value into CSV text. NULL and DBNull both become an empty string.
        if (val == null || val is DBNull) return "";
        // Invariant culture keeps "." as the decimal separator. With a Polish culture, 12.5 would
        // come out as "12,5", and that comma would force the value to be quoted.
        if (val is decimal d) return d.ToString(System.Globalization.CultureInfo.InvariantCulture);
        if (val is double dbl) return dbl.ToString(System.Globalization.CultureInfo.InvariantCulture);
        if (val is float flt) return flt.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // Dates use a fixed 24-hour format, for example "2024-01-05 14:03:00", whatever the
        // current culture is.
        if (val is DateTime dt) return dt.ToString("yyyy-MM-dd HH:mm:ss",
            System.Globalization.CultureInfo.InvariantCulture);
        // Any other type uses its own ToString under the current culture. The ?? guards against an
        // override that returns null.
        return val.ToString() ?? "";
    }

    /// <summary>
    /// Quotes a value only when it contains a comma, a double quote, CR or LF, and doubles every
    /// quote inside it. For example, a"b becomes "a""b". Plain values pass through unchanged.
    /// </summary>
    private static string CsvEscape(string value)
    {
        if (value.Contains(',') || value.Contains('"') || value.Contains('\n') || value.Contains('\r'))
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        return value;
    }
}

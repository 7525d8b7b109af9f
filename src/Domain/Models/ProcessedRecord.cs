/*
 * Carries one sheet row from the reader to an importer and back to the results grid. The window
 * reads a list of these and hands each one (or, for document items, the whole list) to
 * IImporterSystemu. It then redraws the same objects so the result fields show. A row fills only
 * the properties for its import kind and leaves the others at their defaults. The product and
 * customer property names are also written out as strings in KatalogPolGt, so renaming one here
 * means changing it there too.
 */
namespace SubiektGTTools.Domain.Models;

/// <summary>
/// Jeden wiersz arkusza importu po odczytaniu. Nazwy właściwości to klucze pól (jak w eksporcie):
/// tw_/tc_ dla towarów, adr_/knt_ dla kontrahentów, sk_ dla składników kompletu, ob_ dla pozycji
/// dokumentu. Zero w polach liczbowych i null w pozostałych znaczy "nie podano"; importery po
/// zapisie uzupełniają pola Wynik*.
/// </summary>
public class ProcessedRecord
{
    // --- Towar ---
    public int tw_Id { get; set; }
    public int tw_Rodzaj { get; set; }
    public string? tw_Symbol { get; set; }
    public string? tw_DostSymbol { get; set; }
    public string? tw_Nazwa { get; set; }
    public string? tw_Opis { get; set; }
    public decimal tw_Vat { get; set; }
    public string? tw_PodstKodKresk { get; set; }
    public string? tw_KodyDodatkowe { get; set; }
    public string? tw_JednMiary { get; set; }
    public string? tw_SprzedazJm { get; set; }
    /// <summary>
    /// Because zero means not given, a conversion factor of 0 can never reach the importer as a
    /// real value.
    /// </summary>
    public decimal tw_SprzedazJmPrzelicznik { get; set; }
    public string? tw_ZakupJm { get; set; }
    public decimal tw_ZakupJmPrzelicznik { get; set; }
    /// <summary>
    /// KatalogPolGt builds the keys tw_Pole1 to tw_Pole8 in a loop bounded at 8, so the catalog
    /// offers exactly these eight. A ninth property would not be listed unless that bound changed.
    /// </summary>
    public string? tw_Pole1 { get; set; }
    public string? tw_Pole2 { get; set; }
    public string? tw_Pole3 { get; set; }
    public string? tw_Pole4 { get; set; }
    public string? tw_Pole5 { get; set; }
    public string? tw_Pole6 { get; set; }
    public string? tw_Pole7 { get; set; }
    public string? tw_Pole8 { get; set; }
    public string? tw_WWW { get; set; }
    public string? tw_Cechy { get; set; }
    public string? tw_Grupa { get; set; }
    public string? tw_Charakterystyka { get; set; }
    public string? tw_Uwagi { get; set; }
    /// <summary>
    /// Product flags are plain bool, so an empty cell and an explicit false both arrive as false.
    /// The customer flags below are bool? and keep the two apart.
    /// </summary>
    public bool tw_CenaOtwarta { get; set; }
    public bool tw_SerwisAukcyjny { get; set; }
    public bool tw_SklepInternet { get; set; }
    public bool tw_SprzedazMobilna { get; set; }
    public bool tw_KontrolaTW { get; set; }
    public bool tw_MechanizmPodzielonejPlatnosci { get; set; }
    public bool tw_OdwrotneObciazenie { get; set; }
    public bool tw_ObrotMarza { get; set; }
    public bool tw_Akcyza { get; set; }
    public bool tw_AkcyzaZaznacz { get; set; }
    public bool tw_PrzezWartosc { get; set; }
    public bool tw_JakPrzySp { get; set; }
    public bool tw_WagaEtykiet { get; set; }
    /// <summary>
    /// With zero meaning not given, a PLU or a delivery time of 0 cannot be set through import.
    /// </summary>
    public int tw_CzasDostawy { get; set; }
    public int tw_DniWaznosc { get; set; }
    public int tw_PLU { get; set; }
    public decimal tw_AkcyzaKwota { get; set; }
    public decimal tw_Masa { get; set; }
    public decimal tw_MasaNetto { get; set; }
    public decimal tw_Objetosc { get; set; }
    public string? tw_PKWiU { get; set; }
    public string? tw_SWW { get; set; }
    public string? tw_KodTowaru { get; set; }
    public string? tw_JednStanMin { get; set; }
    /// <summary>Kolumna "Aktywny": true włącza towar, false wyłącza, null nie zmienia.</summary>
    public bool? tw_Zablokowany { get; set; }

    // --- Ceny: kartotekowa (0) i poziomy 1–10 ---
    public decimal tc_CenaNetto0 { get; set; }
    /// <summary>
    /// Levels 1–10 follow the names the catalog interpolates: tc_CenaNetto{n}, tc_CenaBrutto{n},
    /// tc_Zysk{n}, tc_Narzut{n} and tc_Marza{n}. Only level 0, the list price, has a netto value
    /// alone.
    /// </summary>
    public decimal tc_CenaNetto1 { get; set; }
    public decimal tc_CenaNetto2 { get; set; }
    public decimal tc_CenaNetto3 { get; set; }
    public decimal tc_CenaNetto4 { get; set; }
    public decimal tc_CenaNetto5 { get; set; }
    public decimal tc_CenaNetto6 { get; set; }
    public decimal tc_CenaNetto7 { get; set; }
    public decimal tc_CenaNetto8 { get; set; }
    public decimal tc_CenaNetto9 { get; set; }
    public decimal tc_CenaNetto10 { get; set; }
    public decimal tc_CenaBrutto1 { get; set; }
    public decimal tc_CenaBrutto2 { get; set; }
    public decimal tc_CenaBrutto3 { get; set; }
    public decimal tc_CenaBrutto4 { get; set; }
    public decimal tc_CenaBrutto5 { get; set; }
    public decimal tc_CenaBrutto6 { get; set; }
    public decimal tc_CenaBrutto7 { get; set; }
    public decimal tc_CenaBrutto8 { get; set; }
    public decimal tc_CenaBrutto9 { get; set; }
    public decimal tc_CenaBrutto10 { get; set; }
    public decimal tc_Zysk1 { get; set; }
    public decimal tc_Zysk2 { get; set; }
    public decimal tc_Zysk3 { get; set; }
    public decimal tc_Zysk4 { get; set; }
    public decimal tc_Zysk5 { get; set; }
    public decimal tc_Zysk6 { get; set; }
    public decimal tc_Zysk7 { get; set; }
    public decimal tc_Zysk8 { get; set; }
    public decimal tc_Zysk9 { get; set; }
    public decimal tc_Zysk10 { get; set; }
    public decimal tc_Narzut1 { get; set; }
    public decimal tc_Narzut2 { get; set; }
    public decimal tc_Narzut3 { get; set; }
    public decimal tc_Narzut4 { get; set; }
    public decimal tc_Narzut5 { get; set; }
    public decimal tc_Narzut6 { get; set; }
    public decimal tc_Narzut7 { get; set; }
    public decimal tc_Narzut8 { get; set; }
    public decimal tc_Narzut9 { get; set; }
    public decimal tc_Narzut10 { get; set; }
    public decimal tc_Marza1 { get; set; }
    public decimal tc_Marza2 { get; set; }
    public decimal tc_Marza3 { get; set; }
    public decimal tc_Marza4 { get; set; }
    public decimal tc_Marza5 { get; set; }
    public decimal tc_Marza6 { get; set; }
    public decimal tc_Marza7 { get; set; }
    public decimal tc_Marza8 { get; set; }
    public decimal tc_Marza9 { get; set; }
    public decimal tc_Marza10 { get; set; }

    // --- Słowniki rozwiązywane na Id ---
    public string? ProducentSymbol { get; set; }
    public string? DostawcaSymbol { get; set; }
    public string? FunduszSymbol { get; set; }
    public string? KrajPochodzeniaKod { get; set; }
    public string? SprzedazVatSymbol { get; set; }
    public string? ZakupVatSymbol { get; set; }
    public string? RabatNazwa { get; set; }
    public string? ModelNazwa { get; set; }
    public string? KodWyrobuAkcyzowegoWartosc { get; set; }
    public string? FlagaNazwa { get; set; }
    public string? FlagaKomentarz { get; set; }
    public string? OznaczenieJpkVat { get; set; }

    // --- Kontrahent ---
    public string? adr_Symbol { get; set; }
    public string? adr_Nazwa { get; set; }
    public string? adr_NazwaPelna { get; set; }
    public string? adr_Nip { get; set; }
    public string? adr_Regon { get; set; }
    public string? adr_Telefon { get; set; }
    public string? adr_Email { get; set; }
    public string? adr_Miejscowosc { get; set; }
    public string? adr_Ulica { get; set; }
    public string? adr_KodPocztowy { get; set; }
    public string? adr_NrDomu { get; set; }
    public string? adr_NrLokalu { get; set; }
    public string? adr_Imie { get; set; }
    public string? adr_Nazwisko { get; set; }
    public string? adr_PESEL { get; set; }
    public string? adr_rachunek_numer { get; set; }
    public string? adr_rachunek_nazwa { get; set; }
    public string? knt_WWW { get; set; }
    public string? knt_Uwagi { get; set; }
    public string? knt_Lokalizacja { get; set; }
    public string? knt_GaduGadu { get; set; }
    public string? knt_Skype { get; set; }
    public bool? knt_Aktywny { get; set; }
    public bool? knt_CzynnyPodatnikVAT { get; set; }
    public bool? knt_Potencjalny { get; set; }
    public bool? knt_OdbiorcaDetaliczny { get; set; }
    public bool? knt_MetodaKasowa { get; set; }
    /// <summary>
    /// Nullable, unlike the product integers, so a type of 0 is a given value rather than not
    /// given.
    /// </summary>
    public int? knt_Typ { get; set; }
    public string? knt_GrupaNazwa { get; set; }
    /// <summary>
    /// The eight customer custom fields, matched to the catalog loop that builds knt_Pole1 to
    /// knt_Pole8.
    /// </summary>
    public string? knt_Pole1 { get; set; }
    public string? knt_Pole2 { get; set; }
    public string? knt_Pole3 { get; set; }
    public string? knt_Pole4 { get; set; }
    public string? knt_Pole5 { get; set; }
    public string? knt_Pole6 { get; set; }
    public string? knt_Pole7 { get; set; }
    public string? knt_Pole8 { get; set; }
    public string? knt_AdrDostNazwa { get; set; }
    public string? knt_AdrDostMiejscowosc { get; set; }
    public string? knt_AdrDostUlica { get; set; }
    public string? knt_AdrDostKodPocztowy { get; set; }
    public string? knt_AdrDostNrDomu { get; set; }
    public string? knt_AdrDostNrLokalu { get; set; }
    /// <summary>
    /// Consents are bool? like the other customer flags, so an empty cell is not read as a refusal.
    /// </summary>
    public bool? knt_CrmZgodaEmail { get; set; }
    public bool? knt_CrmZgodaMarketing { get; set; }
    public bool? knt_CrmZgodaOsobowe { get; set; }
    public string? knt_FlagaNazwa { get; set; }
    public string? knt_FlagaKomentarz { get; set; }

    // --- Składnik kompletu ---
    public string? sk_SymbolKomplet { get; set; }
    public string? sk_SymbolSkladnik { get; set; }
    public decimal sk_Ilosc { get; set; }

    // --- Pozycja dokumentu ---
    public decimal ob_Ilosc { get; set; }
    public string? ob_StawkaVat { get; set; }
    public decimal ob_CenaNetto { get; set; }
    public decimal ob_CenaBrutto { get; set; }
    public decimal ob_WartoscNetto { get; set; }
    public decimal ob_WartoscBrutto { get; set; }
    public decimal ob_CenaNettoPoRabacie { get; set; }
    public decimal ob_CenaBruttoPoRabacie { get; set; }
    public decimal ob_WartoscNettoPoRabacie { get; set; }
    public decimal ob_WartoscBruttoPoRabacie { get; set; }
    /// <summary>
    /// The only nullable number in this group, so a discount of 0 can be told apart from no
    /// discount given.
    /// </summary>
    public decimal? ob_Rabat { get; set; }
    public string? ob_Opis { get; set; }

    /// <summary>Pola rozszerzone (pw_Pole) według pwp_Id.</summary>
    public Dictionary<int, string?> PolaRozszerzoneById { get; set; } = [];

    // --- Wynik importu wiersza ---
    public bool WynikSukces { get; set; }
    public bool WynikPomin { get; set; }
    public string? WynikUwagi { get; set; }
}

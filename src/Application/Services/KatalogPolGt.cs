/*
 * Builds, on every call, a fresh list of field entries (a key and a help label) for products or
 * for customers. The main window uses this list for the import sheet columns, and, after the
 * export service filters it, for the export field list. Product fields come in a fixed order:
 * plain fields, the list price, five fields per price level 1–10 named from the database, unit and
 * mass fields, then eight custom fields. Customer fields are a fixed list followed by eight custom
 * fields. No state is kept between calls, so new database names show as soon as Pola is called
 * again with the new NazwyZBazy.
 */
using SubiektGTTools.Core;
using SubiektGTTools.Domain.Models;
using SubiektGTTools.Platforma;

namespace SubiektGTTools.Application.Services;

/// <summary>
/// Katalog pól Subiekta GT dla importu i eksportu towarów i kontrahentów. Pole to klucz z
/// ProcessedRecord i z mapy pól eksportu, Nazwa to etykieta z okna pomocy. Poziomy cen i pola
/// własne biorą nazwy z bazy, gdy ta je podaje; poziom cen, którego baza nie nazywa (gdy podaje
/// listę nazwanych), jest pomijany.
/// </summary>
public class KatalogPolGt : IKatalogPol
{
    /// <summary>
    /// Any type other than Towary gets the customer list. Each call returns a new list, so a caller
    /// that changes it does not affect later calls.
    /// </summary>
    public IReadOnlyList<SubiektField> Pola(TypImportu typ, NazwyZBazy nazwy)
        => typ == TypImportu.Towary ? PolaTowaru(nazwy) : PolaKontrahenta(nazwy);

    private static List<SubiektField> PolaTowaru(NazwyZBazy nazwy)
    {
        // The order of entries here is the order the user sees. Keys must stay unique, which is
        // why the list price tc_CenaNetto0 sits here and the level loop below starts at 1.
        var pola = new List<SubiektField>
        {
            new("tw_Symbol", "Symbol"),
            new("tw_Nazwa", "Nazwa"),
            new("tw_Id", "IdTowaru"),
            new("tw_Rodzaj", "Rodzaj"),
            new("tw_PodstKodKresk", "KodKreskowyPodstawowy"),
            new("tw_KodyDodatkowe", "KodKreskowyDodatkowy"),
            new("tw_PLU", "PLU"),
            new("tw_PKWiU", "PKWiU"),
            new("tw_SWW", "SWW"),
            new("tw_KodTowaru", "KodCN"),
            new("tw_DostSymbol", "SymbolUDostawcy"),
            new("tw_Opis", "Opis"),
            new("tw_Charakterystyka", "Charakterystyka"),
            new("tw_Uwagi", "Uwagi"),
            new("tw_WWW", "WWW"),
            new("tw_Vat", "StawkaVat"),
            new("tw_Zablokowany", "Aktywny"),
            new("tw_CenaOtwarta", "CenaOtwarta"),
            new("tw_SerwisAukcyjny", "DoSerwisuAukcyjnego"),
            new("tw_SklepInternet", "DoSklepuInternetowego"),
            new("tw_SprzedazMobilna", "DoSprzedazyMobilnej"),
            new("tw_KontrolaTW", "KontrolaTerminu"),
            new("tw_MechanizmPodzielonejPlatnosci", "ObjetyMechanizmemPP"),
            new("tw_OdwrotneObciazenie", "ObjetyOdwrotnymObciazeniem"),
            new("tw_ObrotMarza", "ObrotMarza"),
            new("tw_Akcyza", "PodlegaAkcyzie"),
            new("tw_AkcyzaZaznacz", "ZaznaczajPodlegaAkcyzie"),
            new("tw_PrzezWartosc", "SprzedazPrzezWartosc"),
            new("tw_WagaEtykiet", "Wazony"),
            new("tw_JakPrzySp", "VatZakJakPrzySp"),
            new("tw_DniWaznosc", "DniWaznosci"),
            new("ProducentSymbol", "Producent"),
            new("DostawcaSymbol", "Dostawca"),
            new("FunduszSymbol", "FunduszPromocji"),
            new("tw_Grupa", "Grupa"),
            new("ModelNazwa", "Model"),
            new("tw_Cechy", "Cecha"),
            new("KrajPochodzeniaKod", "KrajPochodzeniaIntrastat"),
            new("SprzedazVatSymbol", "SprzedazVat"),
            new("ZakupVatSymbol", "ZakupVat"),
            new("RabatNazwa", "Rabat"),
            new("KodWyrobuAkcyzowegoWartosc", "KodWyrobuAkcyzowego"),
            new("FlagaNazwa", "Flaga"),
            new("FlagaKomentarz", "FlagaKomentarz"),
            new("OznaczenieJpkVat", "OznaczenieJpkVat"),
            new("tc_CenaNetto0", "CenaKartotekowa"),
        };

        // Each kept level adds five entries in a fixed order (netto, brutto, zysk, narzut, marża),
        // so with no restriction the ten levels give 50 entries.
        for (var n = 1; n <= 10; n++)
        {
            // A null PoziomyCenJawne keeps every level. A non-null set keeps only its members, so
            // {1, 3} drops levels 2 and 4–10, and an empty set drops them all.
            if (nazwy.PoziomyCenJawne is not null && !nazwy.PoziomyCenJawne.Contains(n)) continue;
            // A kept level without a database name is labelled by its number: level 3 gives "Cena
            // 3 netto", "Cena 3 brutto" and so on. A named level uses its name as the prefix.
            var cena = nazwy.PoziomyCen.TryGetValue(n, out var nazwa) ? nazwa : $"Cena {n}";
            pola.Add(new($"tc_CenaNetto{n}", $"{cena} netto"));
            pola.Add(new($"tc_CenaBrutto{n}", $"{cena} brutto"));
            pola.Add(new($"tc_Zysk{n}", $"{cena} zysk"));
            pola.Add(new($"tc_Narzut{n}", $"{cena} narzut"));
            pola.Add(new($"tc_Marza{n}", $"{cena} marża"));
        }

        pola.AddRange(
        [
            new("tw_JednMiary", "JednostkaMiary"),
            new("tw_SprzedazJm", "SprzedazJm"),
            new("tw_SprzedazJmPrzelicznik", "SprzedazJmPrzelicznik"),
            new("tw_ZakupJm", "ZakupJm"),
            new("tw_ZakupJmPrzelicznik", "ZakupJmPrzelicznik"),
            new("tw_JednStanMin", "StanMinJm"),
            new("tw_CzasDostawy", "CzasDostawy"),
            new("tw_Masa", "MasaBrutto"),
            new("tw_MasaNetto", "MasaNetto"),
            new("tw_Objetosc", "Objetosc"),
            new("tw_AkcyzaKwota", "KwotaAkcyzy"),
        ]);
        // Custom fields are never skipped. All eight appear, labelled with the database name when
        // there is one and "Pole1" to "Pole8" otherwise.
        for (var n = 1; n <= 8; n++)
            pola.Add(new($"tw_Pole{n}", nazwy.PolaWlasneTowaru.TryGetValue(n, out var nazwa) ? nazwa : $"Pole{n}"));
        return pola;
    }

    private static List<SubiektField> PolaKontrahenta(NazwyZBazy nazwy)
    {
        // Customer keys mix the adr_ and knt_ prefixes of ProcessedRecord, and several labels
        // differ from their key, such as adr_Imie shown as OsobaImie.
        var pola = new List<SubiektField>
        {
            new("adr_Symbol", "Symbol"),
            new("adr_Nazwa", "Nazwa"),
            new("adr_NazwaPelna", "NazwaPelna"),
            new("adr_Nip", "NIP"),
            new("adr_Regon", "REGON"),
            new("adr_PESEL", "PESEL (właściciela)"),
            new("knt_Typ", "Typ"),
            new("knt_Aktywny", "Aktywny"),
            new("knt_Potencjalny", "Potencjalny"),
            new("knt_GrupaNazwa", "Grupa"),
            new("knt_Lokalizacja", "Lokalizacja"),
            new("adr_Miejscowosc", "Miejscowość"),
            new("adr_Ulica", "Ulica"),
            new("adr_NrDomu", "NrDomu"),
            new("adr_NrLokalu", "NrLokalu"),
            new("adr_KodPocztowy", "KodPocztowy"),
            new("adr_Wojewodztwo", "Województwo"),
            new("knt_AdrDostNazwa", "AdrDostNazwa"),
            new("knt_AdrDostMiejscowosc", "AdrDostMiejscowosc"),
            new("knt_AdrDostUlica", "AdrDostUlica"),
            new("knt_AdrDostKodPocztowy", "AdrDostKodPocztowy"),
            new("knt_AdrDostNrDomu", "AdrDostNrDomu"),
            new("knt_AdrDostNrLokalu", "AdrDostNrLokalu"),
            new("adr_Telefon", "Telefon"),
            new("adr_Email", "Email"),
            new("knt_WWW", "WWW"),
            new("knt_GaduGadu", "GaduGadu"),
            new("knt_Skype", "Skype"),
            new("adr_Imie", "OsobaImie"),
            new("adr_Nazwisko", "OsobaNazwisko"),
            new("knt_Uwagi", "Uwagi"),
            new("knt_CzynnyPodatnikVAT", "CzynnyPodatnikVAT"),
            new("knt_OdbiorcaDetaliczny", "OdbiorcaDetaliczny"),
            new("knt_MetodaKasowa", "MetodaKasowa"),
            new("adr_formaplatnosci", "FormaPlatnosci"),
            new("adr_terminplatnosci", "TerminPlatnosci"),
            new("adr_rachunek_nazwa", "NazwaRachunku"),
            new("adr_rachunek_numer", "NumerRachunku"),
            new("knt_FlagaNazwa", "Flaga"),
            new("knt_FlagaKomentarz", "FlagaKomentarz"),
            new("knt_CrmZgodaEmail", "CrmZgodaEmail"),
            new("knt_CrmZgodaMarketing", "CrmZgodaMarketing"),
            new("knt_CrmZgodaOsobowe", "CrmZgodaOsobowe"),
        };
        // Same rule as for product custom fields, using the customer names from the database.
        for (var n = 1; n <= 8; n++)
            pola.Add(new($"knt_Pole{n}", nazwy.PolaWlasneKontrahenta.TryGetValue(n, out var nazwa) ? nazwa : $"Pole{n}"));
        return pola;
    }
}

/*
 * Runs import rules against a Stanowisko: each test prepares products or contractors, imports
 * ProcessedRecord rows through s.Importer, then checks the row's outcome fields and the database
 * via Skalar or Wczytaj. The static import of ImportTests supplies BezCzyszczenia and Dokumenty.
 */
using SubiektGTTools.Domain.Models;
using SubiektGTTools.Infrastructure.Sfera;
using static SubiektGTTools.Tests.ImportTests;

namespace SubiektGTTools.Tests;

/// <summary>Reguły, na których stoją zadania importu: każda grupa przypadków idzie inną ścieżką.</summary>
public class RegulyTests
{
    /// <summary>
    /// Reads the barcode collection through dynamic; Element is indexed from 1 to Liczba, so the
    /// range starts at 1.
    /// </summary>
    private static List<string> Kody(object t)
        => Enumerable.Range(1, (int)((dynamic)t).KodyKreskowe.Liczba).Select(i => (string)((dynamic)t).KodyKreskowe.Element(i).Kod).ToList();

    [Fact]
    public void Istniejace_PominiecieIBezZakladaniaNowych()
    {
        using var s = new Stanowisko();
        s.Towar("A");
        s.Kontrahent("K");

        var towar = new ProcessedRecord { tw_Symbol = "A", tw_Nazwa = "zmiana" };
        // Products skip an existing record with PomijWiersz, contractors with Pomin; the last
        // argument allows creating new records only when true.
        s.Importer.ImportujTowar(towar, KluczImportu.SymbolTowaru, IstniejacyRekordZachowanie.PomijWiersz, BezCzyszczenia, true);
        var kontrahent = new ProcessedRecord { adr_Symbol = "K", adr_Nazwa = "zmiana" };
        s.Importer.ImportujKontrahenta(kontrahent, KluczImportu.Symbol, IstniejacyRekordZachowanie.Pomin, BezCzyszczenia, true);
        var nowy = new ProcessedRecord { tw_Symbol = "B" };
        // "B" is absent and creating is off, so the row is skipped even with Aktualizuj.
        s.Importer.ImportujTowar(nowy, KluczImportu.SymbolTowaru, IstniejacyRekordZachowanie.Aktualizuj, BezCzyszczenia, false);

        Assert.Equal((true, "Pominięto (już istnieje)"), (towar.WynikPomin, towar.WynikUwagi));
        Assert.Equal((true, "Pominięto (już istnieje)"), (kontrahent.WynikPomin, kontrahent.WynikUwagi));
        Assert.Equal((true, "Pominięto (brak w bazie, nie zakładamy nowych)"), (nowy.WynikPomin, nowy.WynikUwagi));
        // The name "zmiana" was never written, and a count of one shows "B" was not added.
        Assert.Null(s.Skalar<string>("SELECT tw_Nazwa FROM tw__Towar WHERE tw_Symbol = 'A'"));
        Assert.Equal(1L, s.Skalar<long>("SELECT COUNT(*) FROM tw__Towar"));
    }

    [Fact]
    public void NieaktywnyTowar_ZostajeChybaZeWierszGoWlacza()
    {
        using var s = new Stanowisko();
        s.Towar("N", ustaw: t => t.Aktywny = false);

        var bez = new ProcessedRecord { tw_Symbol = "N", tw_Nazwa = "X" };
        s.Importer.ImportujTowar(bez, KluczImportu.SymbolTowaru, IstniejacyRekordZachowanie.Aktualizuj, BezCzyszczenia, true);
        Assert.True(bez.WynikPomin);
        Assert.StartsWith("Pominięto: towar nieaktywny", bez.WynikUwagi);

        // Setting tw_Zablokowany in the row lets the inactive product through; the stored column
        // then reads false, the opposite of the row value, and the next row with false stores
        // true.
        var wlacz = new ProcessedRecord { tw_Symbol = "N", tw_Nazwa = "Y", tw_Zablokowany = true };
        s.Importer.ImportujTowar(wlacz, KluczImportu.SymbolTowaru, IstniejacyRekordZachowanie.Aktualizuj, BezCzyszczenia, true);
        Assert.True(wlacz.WynikSukces, wlacz.WynikUwagi);
        Assert.Equal(("Y", false), (s.Skalar<string>("SELECT tw_Nazwa FROM tw__Towar"), s.Skalar<bool>("SELECT tw_Zablokowany FROM tw__Towar")));

        var wylacz = new ProcessedRecord { tw_Symbol = "N", tw_Zablokowany = false };
        s.Importer.ImportujTowar(wylacz, KluczImportu.SymbolTowaru, IstniejacyRekordZachowanie.Aktualizuj, BezCzyszczenia, true);
        Assert.True(s.Skalar<bool>("SELECT tw_Zablokowany FROM tw__Towar"));
    }

    [Fact]
    public void Czyszczenie_OprozniaKolekcjePrzedZapisem()
    {
        using var s = new Stanowisko();
        // Product X exists so that T can list it as a component.
        s.Towar("X");
        s.Towar("T", ustaw: t =>
        {
            t.Cechy.Dodaj(5); t.Zdjecia.Dodaj("a.jpg"); t.KodyKreskowe.Dodaj("K1"); t.Skladniki.Dodaj("X"); t.Miary.Dodaj("opak");
        });
        s.Kontrahent("K", k => { k.Telefony.Dodaj("1"); k.Telefony.Dodaj("2"); k.Cechy.Dodaj(3); });
        // Every option but the sixth is on; with these the product's five collections and the
        // contractor's features end up empty.
        var wszystko = new CleanupOptions(true, true, true, true, true, false, true, true);

        var towar = new ProcessedRecord { tw_Symbol = "T" };
        s.Importer.ImportujTowar(towar, KluczImportu.SymbolTowaru, IstniejacyRekordZachowanie.Aktualizuj, wszystko, true);
        var kontrahent = new ProcessedRecord { adr_Symbol = "K", adr_Telefon = "9" };
        s.Importer.ImportujKontrahenta(kontrahent, KluczImportu.Symbol, IstniejacyRekordZachowanie.Aktualizuj, wszystko, true);

        Assert.True(towar.WynikSukces && kontrahent.WynikSukces);
        var t2 = s.Subiekt.Towary.Wczytaj("T");
        Assert.Equal([0, 0, 0, 0, 0], new[] { (int)t2.Cechy.Liczba, (int)t2.Zdjecia.Liczba, (int)t2.KodyKreskowe.Liczba, (int)t2.Skladniki.Liczba, (int)t2.Miary.Liczba });
        var k2 = s.Subiekt.Kontrahenci.Wczytaj("K");
        // The two old phones are gone and only the row's phone "9" remains.
        Assert.Equal((0, 1, "9"), ((int)k2.Cechy.Liczba, (int)k2.Telefony.Liczba, (string)k2.Telefony.Element(1).Numer));
    }

    [Fact]
    public void KodyDodatkowe_DopisaneBezPowtorzenZastapioneIWyczyszczone()
    {
        using var s = new Stanowisko();
        s.Towar("T", ustaw: t => { t.KodyKreskowe.Podstawowy = "P"; t.KodyKreskowe.Dodaj("A"); });
        var dlugi = new string('9', 21);
        void Importuj(string kody, bool zastap, string? uwagi)
        {
            var r = new ProcessedRecord { tw_Symbol = "T", tw_KodyDodatkowe = kody };
            s.Importer.ImportujTowar(r, KluczImportu.SymbolTowaru, IstniejacyRekordZachowanie.Aktualizuj,
                BezCzyszczenia with { ZastapKodyDodatkowe = zastap }, true);
            Assert.True(r.WynikSukces);
            Assert.Equal(uwagi, r.WynikUwagi);
        }

        // Codes may be split by ";", "|" or ",": "a" matches "A" regardless of case and is not
        // added again, "P" is already the primary code, "B" is added, and the 21-character code is
        // rejected with a note ending in a comma.
        Importuj($"a;B|P,{dlugi}", false, $"kod dodatkowy {dlugi} za długi (maks. 20 znaków),");
        Assert.Equal(["A", "B"], Kody((object)s.Subiekt.Towary.Wczytaj("T")));
        // With ZastapKodyDodatkowe the list is replaced rather than extended, so only "C" is left.
        Importuj("C", true, null);
        Assert.Equal(["C"], Kody((object)s.Subiekt.Towary.Wczytaj("T")));
        Assert.Equal("C", s.Skalar<string>("SELECT kk_Kod FROM tw_KodKreskowy"));
        // The word "usuń", trimmed of spaces, clears all extra codes.
        Importuj(" usuń ", false, null);
        Assert.Empty(Kody((object)s.Subiekt.Towary.Wczytaj("T")));
    }

    [Fact]
    public void Ceny_PoziomNieuzywanyPrzezSubiektaZUwaga()
    {
        // Only levels 1 and 2 are in use, so level 5 is dropped with a note while level 1 is
        // saved.
        using var s = new Stanowisko(gt => gt.PoziomyCen = [1, 2]);
        var r = new ProcessedRecord { tw_Symbol = "T", tc_CenaNetto1 = 4, tc_CenaBrutto5 = 3 };

        s.Importer.ImportujTowar(r, KluczImportu.SymbolTowaru, IstniejacyRekordZachowanie.Aktualizuj, BezCzyszczenia, true);

        Assert.True(r.WynikSukces);
        Assert.Equal("cena 5 pominięta: Subiekt nie używa tego poziomu cen (brak nazwy w parametrach),", r.WynikUwagi);
        Assert.Equal(4m, s.Skalar<decimal>("SELECT tc_CenaNetto1 FROM tw_Cena"));
    }

    /// <summary>
    /// Lookup order: the current rate if its value matches, then the symbol among rates of the
    /// current rate's country before domestic ones, then the name, then the value written as a
    /// fraction; anything else throws.
    /// </summary>
    [Fact]
    public void ZnajdzStawkeVat_KolejnoscDopasowaniaIBlad()
    {
        DokumentyImporter.StawkaVat Stawka(int id, decimal stawka, string symbol, int? kraj = null) => new()
        {
            Id = id, Stawka = stawka, Symbol = symbol, Nazwa = symbol + " proc.", Widoczna = true, Zagraniczna = kraj is not null, IdPanstwo = kraj
        };
        DokumentyImporter.StawkaVat[] stawki = [Stawka(1, 23, "23"), Stawka(2, 8, "8"), Stawka(3, 19, "19", 276), Stawka(4, 23, "23", 276), Stawka(5, 0, "zw")];

        Assert.Equal(4, DokumentyImporter.ZnajdzStawkeVat(stawki, "23 %", 4));   // bieżąca stawka o tej wartości zostaje
        // Current rate 3 has country 276, so symbol "23" picks rate 4 from that country rather
        // than domestic rate 1.
        Assert.Equal(4, DokumentyImporter.ZnajdzStawkeVat(stawki, "23", 3));     // symbol: najpierw stawki kraju bieżącej
        Assert.Equal(1, DokumentyImporter.ZnajdzStawkeVat(stawki, "23", 2));     // symbol: krajowa
        Assert.Equal(5, DokumentyImporter.ZnajdzStawkeVat(stawki, "ZW", 1));
        Assert.Equal(2, DokumentyImporter.ZnajdzStawkeVat(stawki, "8 proc.", 1)); // nazwa
        // The decimal comma is accepted: 0,08 means 8 %, matching rate 2.
        Assert.Equal(2, DokumentyImporter.ZnajdzStawkeVat(stawki, "0,08", 1));   // wartość jako ułamek
        var blad = Assert.Throws<InvalidOperationException>(() => DokumentyImporter.ZnajdzStawkeVat(stawki, "abc", 1));
        Assert.StartsWith("Nieznana stawka VAT „abc”", blad.Message);
    }

    [Fact]
    public void Dokument_BladZapisuOznaczaPozycjeNiezapisane()
    {
        using var s = new Stanowisko();
        Dokumenty(s);
        // One product found with a valid quantity, one found with a negative quantity, and one
        // barcode that matches no product.
        var dobra = new ProcessedRecord { tw_PodstKodKresk = "5901", ob_Ilosc = 2 };
        var ujemna = new ProcessedRecord { tw_PodstKodKresk = "5902", ob_Ilosc = -1 };
        var brak = new ProcessedRecord { tw_PodstKodKresk = "0000" };

        // The document save fails as a whole and the exception reaches the caller, but each row
        // has its outcome set first.
        Assert.Throws<InvalidOperationException>(() => s.Importer.DodajPozycjeDokumentu(1, [dobra, ujemna, brak], KluczImportu.Kod));

        const string niezapisany = "Dokument nie został zapisany: Subiekt zgłosił nieokreślony błąd operacji. (0x80004005)";
        // Both found positions, the valid one included, carry the same save error, the unfound one
        // keeps its own message, and document 1 has no saved positions.
        Assert.Equal([(false, niezapisany), (false, niezapisany), (false, "Nie znaleziono towaru")],
            new[] { dobra, ujemna, brak }.Select(p => (p.WynikSukces, p.WynikUwagi)));
        Assert.Empty(s.Subiekt.SuDokumentyManager.ZapisanePozycje(1));
    }
}

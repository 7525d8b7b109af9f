/*
 * Exercises ImporterGt against the Sfera and SQL Server environment held by Stanowisko, one
 * scenario per test. The scenarios are goods with every field followed by an update, contractors
 * matched by NIP or created, kit components, document positions found by barcode, dictionary
 * caches refreshed after database changes, and a Sfera error turned into a note. Each test seeds
 * rows through s.Sql or helper methods and runs an import call. That call records its outcome in
 * the ProcessedRecord's WynikSukces and WynikUwagi, which the test then checks against Sfera
 * objects or direct SQL.
 */
using SubiektGTTools.Domain.Models;

namespace SubiektGTTools.Tests;

/// <summary>Jedno zadanie na test: import przez ImporterGt na stand-inach Sfery i SQL Servera.</summary>
public class ImportTests
{
    /// <summary>
    /// Every CleanupOptions flag is false, so no clearing options take part in these imports. The
    /// field is internal so that other test classes can pass the same value.
    /// </summary>
    internal static readonly CleanupOptions BezCzyszczenia = new(false, false, false, false, false, false, false, false);

    [Fact]
    public async Task NowyTowarZeWszystkimiPolamiIAktualizacjaIstniejacego()
    {
        // Price levels 3 and 1 are enabled in that order, so tc_CenaNetto3 is expected in
        // t.Ceny[1] with Id 3.
        using var s = new Stanowisko(gt => gt.PoziomyCen = [3, 1]);
        // These rows seed the identifier counters, a producer and extended field 44 of kind -14,
        // the kind loaded for goods. The asserts expect the new group "Ręczne" at id 6 and the
        // feature "Stal" at id 1.
        s.Sql("""
            INSERT INTO ins_ident VALUES ('sl_GrupaTw', 5), ('sl_CechaTw', 1);
            INSERT INTO kh__Kontrahent (kh_Id, kh_Symbol, kh_Zablokowany) VALUES (7, 'PROD', 0);
            INSERT INTO pw_Pole VALUES (44, -14, 'pwd_Tekst01', 'Kolor', 0);
            """);
        // Loads the goods' extended field definitions so that key 44 in PolaRozszerzoneById is
        // known before the import runs.
        await s.PolaRozszerzone.ZaladujDlaTowaruAsync();
        // The values hit the limits: the 21-character symbol is cut to 20 ("SYMBOL-DLUZSZY-NIZ-2")
        // and the 60-character name to 50. The padded barcode is trimmed, "111;222" becomes two
        // additional barcodes, and only the last segment of the group path is expected as the
        // group name.
        var rekord = new ProcessedRecord
        {
            tw_Symbol = "SYMBOL-DLUZSZY-NIZ-20", tw_Nazwa = new string('N', 60), tw_Vat = 23,
            tw_PodstKodKresk = " 5900000000001 ", tw_KodyDodatkowe = "111;222", tc_CenaNetto3 = 9.99m, tw_Pole2 = "X",
            tw_Grupa = "Narzędzia > Ręczne", tw_Cechy = "Stal", ProducentSymbol = "PROD",
            PolaRozszerzoneById = { [44] = "czerwony" }
        };

        s.Importer.ImportujTowar(rekord, KluczImportu.SymbolTowaru, IstniejacyRekordZachowanie.Aktualizuj, BezCzyszczenia, true);

        Assert.True(rekord.WynikSukces, rekord.WynikUwagi);
        Assert.Null(rekord.WynikUwagi);
        var t = s.Subiekt.Towary.Wczytaj("SYMBOL-DLUZSZY-NIZ-2");
        Assert.Equal(new string('N', 50), (string)t.Nazwa);
        // The expected values are VAT id 100001 for rate 23, group 6 created from the path, and
        // producer 7 from the contractor with symbol PROD.
        Assert.Equal((100001, "5900000000001", 6, 7, "X"), ((int)t.SprzedazVatId, (string)t.KodyKreskowe.Podstawowy, (int)t.GrupaId, (int)t.ProducentId, (string)t.Pole2));
        Assert.Equal(("111", "222"), ((string)t.KodyKreskowe.Element(1).Kod, (string)t.KodyKreskowe.Element(2).Kod));
        Assert.Equal((3, 9.99m), ((int)t.Ceny[1].Id, (decimal)t.Ceny[1].Netto));
        Assert.Equal(1, (int)t.Cechy.Element(1).Id);
        Assert.Equal("czerwony", t.PoleWlasne["Kolor"]);
        Assert.Equal("Ręczne", s.Skalar<string>("SELECT grt_Nazwa FROM sl_GrupaTw WHERE grt_Id = 6"));
        Assert.Equal("Stal", s.Skalar<string>("SELECT ctw_Nazwa FROM sl_CechaTw WHERE ctw_Id = 1"));

        // The second import uses the already truncated symbol, so it finds the same good and
        // changes its name while the row count stays 1.
        var zmiana = new ProcessedRecord { tw_Symbol = "SYMBOL-DLUZSZY-NIZ-2", tw_Nazwa = "Nowa" };
        s.Importer.ImportujTowar(zmiana, KluczImportu.SymbolTowaru, IstniejacyRekordZachowanie.Aktualizuj, BezCzyszczenia, true);
        Assert.True(zmiana.WynikSukces, zmiana.WynikUwagi);
        Assert.Equal(1L, s.Skalar<long>("SELECT COUNT(*) FROM tw__Towar"));
        Assert.Equal("Nowa", s.Skalar<string>("SELECT tw_Nazwa FROM tw__Towar"));
    }

    [Fact]
    public void KontrahentDopasowanyPoNipIZakladanyNowy()
    {
        using var s = new Stanowisko();
        // The stored NIP has digits only, while the import below gives it with dashes and is still
        // expected to match.
        var id = s.Kontrahent("ABC", k => { k.NIP = "1234567890"; k.Nazwa = "Stara"; });

        var zmiana = new ProcessedRecord { adr_Nip = "123-456-78-90", adr_Nazwa = "Nowa nazwa", adr_Telefon = "600100200" };
        s.Importer.ImportujKontrahenta(zmiana, KluczImportu.Nip, IstniejacyRekordZachowanie.Aktualizuj, BezCzyszczenia, true);
        // NIP 999 matches no contractor, so a new one is created. The unknown group name leaves
        // the note "Grupa?," while the import still succeeds.
        var nowy = new ProcessedRecord { adr_Symbol = "NOWY", adr_Nip = "999", adr_Nazwa = "Nowy", knt_GrupaNazwa = "Nieznana" };
        s.Importer.ImportujKontrahenta(nowy, KluczImportu.Nip, IstniejacyRekordZachowanie.Aktualizuj, BezCzyszczenia, true);

        Assert.True(zmiana.WynikSukces, zmiana.WynikUwagi);
        Assert.Equal(("Nowa nazwa", "600100200"), (s.Skalar<string>("SELECT adr_Nazwa FROM adr__Ewid WHERE adr_IdObiektu = @id", new { id }),
            s.Skalar<string>("SELECT adr_Telefon FROM adr__Ewid WHERE adr_IdObiektu = @id", new { id })));
        Assert.True(nowy.WynikSukces, nowy.WynikUwagi);
        Assert.Equal("Grupa?,", nowy.WynikUwagi);
        Assert.Equal(2L, s.Skalar<long>("SELECT COUNT(*) FROM kh__Kontrahent"));
    }

    [Fact]
    public void SkladnikKompletuZIlosciaZeroJakoJeden()
    {
        using var s = new Stanowisko();
        s.Towar("KPL", rodzaj: 8);
        s.Towar("SKL");
        // Quantity 0 is expected to be stored as 1. BRAK is not a known good, so that component
        // fails with an error note and is not added.
        var rekord = new ProcessedRecord { sk_SymbolKomplet = "KPL", sk_SymbolSkladnik = "SKL", sk_Ilosc = 0 };
        var brak = new ProcessedRecord { sk_SymbolKomplet = "KPL", sk_SymbolSkladnik = "BRAK", sk_Ilosc = 1 };

        s.Importer.DodajSkladnikKompletu(rekord);
        s.Importer.DodajSkladnikKompletu(brak);

        Assert.True(rekord.WynikSukces, rekord.WynikUwagi);
        Assert.False(brak.WynikSukces);
        Assert.StartsWith("Błąd dodawania składnika", brak.WynikUwagi);
        var skladniki = s.Subiekt.Towary.Wczytaj("KPL").Skladniki;
        Assert.Equal(1, skladniki.Liczba);
        Assert.Equal(("SKL", 1m), ((string)skladniki.Element(1).Symbol, (decimal)skladniki.Element(1).Ilosc));
    }

    /// <summary>Dokumenty, towary z kodami i stawki VAT do zadań na pozycjach dokumentu.</summary>
    internal static void Dokumenty(Stanowisko s)
    {
        s.Sql("""
            INSERT INTO sl_StawkaVAT (vat_Id, vat_Nazwa, vat_Symbol, vat_Stawka, vat_CzyWidoczna, vat_CzySystemowa, vat_StawkaZagraniczna)
                VALUES (100001, '23%', '23', 23, 1, 1, 0), (100002, '8%', '8', 8, 1, 1, 0);
            INSERT INTO sl_Magazyn VALUES (1, 'Główny');
            INSERT INTO kh__Kontrahent (kh_Id, kh_Symbol, kh_Imie, kh_Nazwisko) VALUES (50, 'JK', 'Jan', 'Kowalski');
            INSERT INTO dok__Dokument (dok_Id, dok_Typ, dok_Status, dok_NrPelny, dok_DataWyst, dok_MagId, dok_PlatnikId)
                VALUES (1, 2, 0, 'FS 1/2026', '2026-12-01 10:00:00', 1, 50), (2, 99, 0, 'XX 5/2026', '2026-11-30 00:00:00', NULL, NULL);
            """);
        s.Towar("MLOT", ustaw: t => t.KodyKreskowe.Podstawowy = "5901");
        s.Towar("GWOZDZ", ustaw: t => t.KodyKreskowe.Podstawowy = "5902");
    }

    [Fact]
    public void PozycjeDokumentuPoKodzieKreskowym()
    {
        using var s = new Stanowisko();
        Dokumenty(s);

        // Dates are formatted yyyy-MM-dd, and a missing warehouse or payer gives an empty string.
        // The unknown document type 99 is shown as "#99".
        var ostatnie = s.Importer.OstatnieDokumenty();
        Assert.Equal([new DokumentInfo(1, "FS 1/2026", "2026-12-01", "Główny", "Jan Kowalski", "FS", 0),
                      new DokumentInfo(2, "XX 5/2026", "2026-11-30", "", "", "#99", 0)], ostatnie);
        Assert.Equal([1], s.Importer.SzukajDokumentow("1/2026").Select(d => d.Id));
        // Only "0000" is reported as missing: 5901 is a barcode, and GWOZDZ, although it is a
        // symbol rather than a barcode, is not reported either.
        Assert.Equal(["0000"], s.Importer.ZnajdzNieistniejaceTowary(["5901", "0000", "GWOZDZ"], KluczImportu.Kod));

        // "8%" is resolved through vat_Nazwa to id 100002. Quantity, price, discount and
        // description are expected back unchanged on the saved position.
        var dobra = new ProcessedRecord { tw_PodstKodKresk = "5901", ob_StawkaVat = "8%", ob_Ilosc = 3, ob_CenaNetto = 10, ob_Rabat = 5, ob_Opis = "uwaga" };
        var brak = new ProcessedRecord { tw_PodstKodKresk = "0000", ob_Ilosc = 1 };
        s.Importer.DodajPozycjeDokumentu(1, [dobra, brak], KluczImportu.Kod);

        Assert.True(dobra.WynikSukces, dobra.WynikUwagi);
        Assert.Equal((false, "Nie znaleziono towaru"), (brak.WynikSukces, brak.WynikUwagi));
        dynamic pozycja = Assert.Single(s.Subiekt.SuDokumentyManager.ZapisanePozycje(1));
        Assert.Equal((100002, 3m, 10m, 5m, "uwaga"), ((int)pozycja.VatId, (decimal)pozycja.IloscJm, (decimal)pozycja.CenaNettoPrzedRabatem,
            (decimal)pozycja.RabatProcent, (string)pozycja.Opis));
    }

    [Fact]
    public async Task OdswiezenieSlownikowINazwZBazy()
    {
        using var s = new Stanowisko();
        // The first lookup fills the group cache, so the VIP row inserted next stays invisible
        // until WyczyscPamiec. After that the lookup matches "vip" regardless of case.
        Assert.Null(s.Slowniki.RozwiazGrupeKontrahenta("VIP"));
        s.Sql("""
            INSERT INTO sl_GrupaKh VALUES (3, 'VIP');
            INSERT INTO tw_Parametr (twp_Id, twp_NazwaCeny1, twp_NazwaCeny2, twp_Nazwa2) VALUES (1, 'Detaliczna', ' ', ' Kolor ');
            INSERT INTO kh_ParametrG (khp_Nazwa1) VALUES ('Opiekun');
            INSERT INTO pw_Pole VALUES (1, -14, 'a', 'Towarowe', 0), (2, -12, 'b', 'Klienta', 0);
            """);
        Assert.Null(s.Slowniki.RozwiazGrupeKontrahenta("VIP"));
        s.Importer.WyczyscPamiec();
        Assert.Equal(3, s.Slowniki.RozwiazGrupeKontrahenta("vip"));

        // A blank price-level name gives no entry and custom field names are trimmed, so " Kolor "
        // appears as "Kolor" under key 2. Extended fields of kind -14 load for goods and those of
        // kind -12 load for contractors.
        var nazwy = await s.PolaRozszerzone.WczytajNazwyAsync();
        Assert.Equal(new Dictionary<int, string> { [1] = "Detaliczna" }, nazwy.PoziomyCen);
        Assert.Equal(new Dictionary<int, string> { [2] = "Kolor" }, nazwy.PolaWlasneTowaru);
        Assert.Equal("Opiekun", nazwy.PolaWlasneKontrahenta[1]);
        Assert.Equal([1], nazwy.PoziomyCenJawne!);
        Assert.Equal(["Towarowe"], (await s.PolaRozszerzone.ZaladujDlaTowaruAsync()).Select(p => p.Nazwa));
        Assert.Equal(["Klienta"], (await s.PolaRozszerzone.ZaladujDlaKontrahentaAsync()).Select(p => p.Nazwa));
        Assert.Equal("Klienta", s.PolaRozszerzone.ZnajdzPoPwpIdKontrahenta(2)!.Nazwa);
    }

    [Fact]
    public void BladSferyOpisanyZTabeli()
    {
        using var s = new Stanowisko();
        // Towar jest w bazie, ale Sfera go nie wczyta.
        s.Sql("INSERT INTO tw__Towar (tw_Id, tw_Symbol) VALUES (900, 'OBCY')");
        var rekord = new ProcessedRecord { tw_Symbol = "OBCY", tw_Nazwa = "x" };

        s.Importer.ImportujTowar(rekord, KluczImportu.SymbolTowaru, IstniejacyRekordZachowanie.Aktualizuj, BezCzyszczenia, true);

        // The Sfera exception is expected in WynikUwagi as its message followed by the HRESULT in
        // parentheses, with the row marked as failed.
        Assert.False(rekord.WynikSukces);
        Assert.Equal("Obiekt Sfery zgłosił wyjątek. (0x80020009)", rekord.WynikUwagi);
    }
}

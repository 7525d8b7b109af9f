/*
 * Seeds the database behind Stanowisko with two goods, two contractors and their dictionaries. It
 * then drives ExportDanychService end to end and compares the written CSV line by line and the
 * XLSX cell by cell.
 */
using ClosedXML.Excel;
using SubiektGTTools.Application.Services;
using SubiektGTTools.Domain.Models;

namespace SubiektGTTools.Tests;

/// <summary>Grupy, lista rekordów z filtrem i eksport do CSV i XLSX z bazy stand-inu.</summary>
public class EksportTests
{
    /// <summary>
    /// The rows are chosen to exercise the exporter: a name with a comma and one with double quotes
    /// to force CSV quoting, a type-11 address next to the main type-1 address, two barcodes and
    /// two features on one good, and a second good with no price, VAT or producer to give empty
    /// cells.
    /// </summary>
    private static void Dane(Stanowisko s) => s.Sql("""
        INSERT INTO sl_GrupaTw VALUES (1, 'Narzędzia', NULL), (2, 'Farby', NULL);
        INSERT INTO sl_StawkaVAT (vat_Id, vat_Symbol, vat_Stawka, vat_CzyWidoczna) VALUES (100001, '23', 23, 1);
        INSERT INTO kh__Kontrahent (kh_Id, kh_Symbol, kh_Zablokowany, kh_Jednorazowy, kh_IdGrupa) VALUES (7, 'PROD', 0, 0, 1), (8, 'ODB', 0, 0, 2);
        INSERT INTO sl_GrupaKh VALUES (1, 'Dostawcy'), (2, 'Odbiorcy');
        INSERT INTO adr__Ewid (adr_IdObiektu, adr_TypAdresu, adr_Nazwa, adr_NIP, adr_Miejscowosc) VALUES
            (7, 1, 'Producent, S.A.', '111-22-33-444', 'Kraków'), (8, 1, 'Odbiorca', '555', 'Gdańsk'), (8, 11, 'Magazyn', NULL, 'Gdynia');
        INSERT INTO tw__Towar (tw_Id, tw_Symbol, tw_Nazwa, tw_IdGrupa, tw_IdVatSp, tw_IdProducenta, tw_Usuniety, tw_Zablokowany, tw_Rodzaj)
            VALUES (1, 'MLOT', 'Młotek', 1, 100001, 7, 0, 0, 1), (2, 'FARBA', 'Farba "biała"', 2, NULL, NULL, 0, 0, 1);
        INSERT INTO tw_Cena (tc_IdTowar, tc_CenaNetto1) VALUES (1, 12.5);
        INSERT INTO tw_KodKreskowy (kk_IdTowar, kk_Kod) VALUES (1, '590002'), (1, '590001');
        INSERT INTO sl_CechaTw VALUES (1, 'Stal'), (2, 'Drewno');
        INSERT INTO tw_CechaTw VALUES (1, 1), (1, 2);
        """);

    [Fact]
    public async Task Eksport_TowarowDoCsvIKontrahentowDoXlsx()
    {
        using var s = new Stanowisko();
        Dane(s);
        var eksport = new ExportDanychService(s.Sfera);

        // Groups come back in name order rather than id order, and the filter "młot" matches
        // "Młotek" despite the different case.
        Assert.Equal(["Farby", "Narzędzia"], (await eksport.PobierzGrupyAsync(TypImportu.Towary)).Select(g => g.Nazwa));
        var rekordy = await eksport.PobierzRekordyAsync(TypImportu.Towary, new ExportDbFilters { Nazwa = "młot" });
        Assert.Equal((1, "MLOT", "Młotek"), (rekordy.Single().Id, rekordy.Single().Symbol, rekordy.Single().Nazwa));

        var csv = Path.GetTempFileName();
        SubiektField[] pola = [new("tw_Symbol", "Symbol"), new("tw_Nazwa", "Nazwa"), new("tc_CenaNetto1", "Cena"), new("tw_Grupa", "Grupa"),
            new("tw_Vat", "VAT"), new("ProducentSymbol", "Producent"), new("tw_KodyDodatkowe", "Kody"), new("tw_Cechy", "Cechy")];
        await eksport.EksportujAsync(TypImportu.Towary, pola, csv, ExportFormat.Csv);
        // Rows follow symbol order. The inner quotes of the quoted name are doubled, missing
        // values leave empty fields, and the price is written with four decimals. Multi-value
        // fields are joined with ", " and quoted because of that comma.
        Assert.Equal([
            "Symbol,Nazwa,Cena,Grupa,VAT,Producent,Kody,Cechy",
            "FARBA,\"Farba \"\"biała\"\"\",,Farby,,,,",
            "MLOT,Młotek,12.5000,Narzędzia,23,PROD,\"590002, 590001\",\"Stal, Drewno\""], File.ReadAllLines(csv));

        var xlsx = Path.GetTempFileName() + ".xlsx";
        SubiektField[] polaKh = [new("adr_Symbol", "Symbol"), new("adr_Nazwa", "Nazwa"), new("adr_Nip", "NIP"),
            new("adr_Miejscowosc", "Miasto"), new("knt_AdrDostMiejscowosc", "Miasto dostawy"), new("knt_GrupaNazwa", "Grupa")];
        // selectedIds limits the sheet to contractor 8, so only the header and one data row are
        // used. The delivery town comes from the type-11 address and the group name from
        // sl_GrupaKh.
        await eksport.EksportujAsync(TypImportu.Kontrahenci, polaKh, xlsx, ExportFormat.Xlsx, selectedIds: [8]);
        using var wb = new XLWorkbook(xlsx);
        var ws = wb.Worksheet(1);
        Assert.Equal(2, ws.LastRowUsed()!.RowNumber());
        Assert.Equal(["Symbol", "Nazwa", "NIP", "Miasto", "Miasto dostawy", "Grupa"], Enumerable.Range(1, 6).Select(c => ws.Cell(1, c).GetString()));
        Assert.Equal(["ODB", "Odbiorca", "555", "Gdańsk", "Gdynia", "Odbiorcy"], Enumerable.Range(1, 6).Select(c => ws.Cell(2, c).GetString()));
    }
}

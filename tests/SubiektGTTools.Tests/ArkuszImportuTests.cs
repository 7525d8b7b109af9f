/*
 * Checks that ArkuszImportu.Wczytaj reads an XLSX sheet into import records. Headers are matched
 * to GT fields from KatalogPolGt, using price-level names from NazwyZBazy, and to extended fields
 * by name. Cell text is converted to the record's types, and blank rows are skipped while the
 * sheet row numbers are kept.
 */
using ClosedXML.Excel;
using SubiektGTTools.Application.Services;
using SubiektGTTools.Core;
using SubiektGTTools.Domain.Models;
using SubiektGTTools.Platforma;

namespace SubiektGTTools.Tests;

public class ArkuszImportuTests
{
    [Fact]
    public void Wczytaj_MapujeNaglowkiIZamieniaTypy()
    {
        var plik = Path.Combine(Path.GetTempPath(), $"arkusz-{Guid.NewGuid():N}.xlsx");
        using (var wb = new XLWorkbook())
        {
            var ws = wb.AddWorksheet("Dane");
            string[] naglowki = ["symbol", "tw_Nazwa", "Detaliczna netto", "Aktywny", "Kolor", "PLU", "Nieznana"];
            for (var i = 0; i < naglowki.Length; i++) ws.Cell(1, i + 1).Value = naglowki[i];
            ws.Cell(2, 1).Value = "A1"; ws.Cell(2, 2).Value = "Młotek"; ws.Cell(2, 3).Value = "12,50";
            ws.Cell(2, 4).Value = "TAK"; ws.Cell(2, 5).Value = "czerwony"; ws.Cell(2, 6).Value = 7; ws.Cell(2, 7).Value = "x";
            // Row 3 stays empty, which is why the expected row numbers are 2 and 4. Row 4 gives
            // the price as a number and the PLU as text that cannot be parsed.
            ws.Cell(4, 1).Value = "B2"; ws.Cell(4, 3).Value = 3.5; ws.Cell(4, 4).Value = "nie"; ws.Cell(4, 6).Value = "siedem";
            wb.SaveAs(plik);
        }
        // Price level 1 is named "Detaliczna", and the header "Detaliczna netto" relies on that
        // name to reach tc_CenaNetto1.
        var nazwy = NazwyZBazy.Brak with { PoziomyCen = new Dictionary<int, string> { [1] = "Detaliczna" } };
        var pola = new KatalogPolGt().Pola(TypImportu.Towary, nazwy);
        ExtendedFieldDef[] rozszerzone = [new() { PwpId = 44, Nazwa = "Kolor" }];

        var wiersze = ArkuszImportu.Wczytaj(plik, pola, rozszerzone);

        Assert.Equal([2, 4], wiersze.Select(w => w.Numer));
        var a = wiersze[0].Rekord;
        Assert.Equal(("A1", "Młotek", 12.50m, true, 7), (a.tw_Symbol, a.tw_Nazwa, a.tc_CenaNetto1, a.tw_Zablokowany, a.tw_PLU));
        Assert.Equal("czerwony", a.PolaRozszerzoneById[44]);
        Assert.Null(a.WynikUwagi);
        var b = wiersze[1].Rekord;
        // An unparsable PLU leaves 0 and a note instead of failing the row, and a blank
        // extended-field cell adds no entry.
        Assert.Equal(("B2", null, 3.5m, false, 0), (b.tw_Symbol, b.tw_Nazwa, b.tc_CenaNetto1, b.tw_Zablokowany, b.tw_PLU));
        Assert.Empty(b.PolaRozszerzoneById);
        Assert.Contains("PLU: nieprawidłowa wartość 'siedem'", b.WynikUwagi);
    }
}

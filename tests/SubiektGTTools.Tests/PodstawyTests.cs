/*
 * Checks rules that work without a live Subiekt: turning exceptions or text into readable Sfera
 * error messages, mapping GTU codes to a bit mask, building the field catalogue per import type,
 * and deciding which fields an export accepts. The export test uses a SferaService that never
 * connects, to show that the export refuses to start.
 */
using System.Runtime.InteropServices;
using SubiektGTTools.Application.Services;
using SubiektGTTools.Core;
using SubiektGTTools.Domain.Models;
using SubiektGTTools.Infrastructure.Sfera;

namespace SubiektGTTools.Tests;

/// <summary>
/// Reguły, które nie potrzebują Subiekta: opisy błędów Sfery, maska GTU, katalog pól i
/// sprawdzanie pól eksportu.
/// </summary>
public class PodstawyTests
{
    /// <summary>
    /// The code is taken from the message text or, when the message is empty, from HResult; the
    /// unchecked cast is needed because these values exceed int.MaxValue.
    /// </summary>
    [Fact]
    public void SferaBledy_OpisujeKodZTresciLubZHResult()
    {
        // Kod w treści komunikatu — opis z SferaBledy.tsv.
        Assert.Equal("Subiekt odrzucił wartość: nieprawidłowy argument. (0x80070057)",
            SferaBledy.Opisz(new Exception("Wywołanie nie powiodło się (HRESULT: 0x80070057)")));
        // Kod tylko w HResult wyjątku.
        Assert.Equal("Obiekt Sfery zgłosił wyjątek. (0x80020009)",
            SferaBledy.Opisz(new COMException("", unchecked((int)0x80020009))));
        // Nieznany kod zostaje tak, jak był.
        Assert.Equal("0x81234567", SferaBledy.Opisz("0x81234567"));
        // An unknown code given as text comes back unchanged, but given as an exception it gets
        // the generic wording with the code in brackets.
        Assert.Equal("Subiekt odrzucił wartość (kod błędu 0x81234567).",
            SferaBledy.Opisz(new COMException("", unchecked((int)0x81234567))));
        // Wpis z %1 to szablon bez wartości do wstawienia, więc się go nie pokazuje.
        Assert.Equal("0x80020005", SferaBledy.Opisz("0x80020005"));
    }

    /// <summary>
    /// GTU number n sets bit n: "GTU_07" gives 1 &lt;&lt; 7 = 128, "gtu09" gives 512 and "1" gives
    /// 2; prefix and case do not matter, while "14", free text and null give 0.
    /// </summary>
    [Theory]
    [InlineData("GTU_07", 128)]
    [InlineData("gtu09", 512)]
    [InlineData("1", 2)]
    [InlineData("NIE WYMAGA", 0)]
    [InlineData("14", 0)]
    [InlineData(null, 0)]
    public void OznaczenieJpkVat_NaMaskeBitowa(string? kod, int maska)
        => Assert.Equal(maska, LookupService.OznaczenieJpkVatToBitmask(kod));

    /// <summary>
    /// Without names from the database, price levels and user fields fall back to numbered labels,
    /// and the last check requires every label to be distinct.
    /// </summary>
    [Fact]
    public void KatalogPol_BezNazwZBazyDajeNumery()
    {
        var pola = new KatalogPolGt().Pola(TypImportu.Towary, NazwyZBazy.Brak);
        Assert.Contains(new SubiektField("tc_CenaNetto10", "Cena 10 netto"), pola);
        Assert.Contains(new SubiektField("tw_Pole3", "Pole3"), pola);
        Assert.Contains(new SubiektField("ProducentSymbol", "Producent"), pola);
        Assert.DoesNotContain(pola, p => p.Pole.StartsWith("adr_"));
        Assert.Equal(pola.Count, pola.Select(p => p.Nazwa).Distinct().Count());
    }

    [Fact]
    public void KatalogPol_NazwyZBazyNazywajaCenyIPolaIPomijajaNienazwanePoziomy()
    {
        // Level 2 gets no price name, so its price columns must vanish rather than fall back to a
        // number.
        var nazwy = new NazwyZBazy(
            new Dictionary<int, string> { [1] = "Detaliczna", [3] = "Hurtowa" },
            new Dictionary<int, string> { [2] = "Kolor" },
            new Dictionary<int, string> { [1] = "Opiekun" },
            new HashSet<int> { 1, 3 });
        var towary = new KatalogPolGt().Pola(TypImportu.Towary, nazwy);
        Assert.Contains(new SubiektField("tc_CenaBrutto3", "Hurtowa brutto"), towary);
        Assert.Contains(new SubiektField("tw_Pole2", "Kolor"), towary);
        Assert.DoesNotContain(towary, p => p.Pole == "tc_CenaNetto2");

        var kontrahenci = new KatalogPolGt().Pola(TypImportu.Kontrahenci, nazwy);
        Assert.Contains(new SubiektField("knt_Pole1", "Opiekun"), kontrahenci);
        Assert.Contains(new SubiektField("adr_Nip", "NIP"), kontrahenci);
    }

    /// <summary>
    /// ObslugujePole ignores case and rejects fields the export cannot read, such as the main
    /// picture.
    /// </summary>
    [Fact]
    public async Task Eksport_ObslugujePoleIBezPolaczeniaOdmawia()
    {
        var eksport = new ExportDanychService(new SferaService());
        Assert.True(eksport.ObslugujePole("tw_Symbol"));
        Assert.True(eksport.ObslugujePole("TW_SYMBOL"));
        Assert.False(eksport.ObslugujePole("tw_ZdjecieGlowne"));
        Assert.False(eksport.ObslugujePole("nieznane"));

        // The temporary file is deleted at once so the path is free and the final check proves the
        // refused export wrote nothing.
        var plik = Path.GetTempFileName();
        File.Delete(plik);
        await Assert.ThrowsAsync<InvalidOperationException>(() => eksport.EksportujAsync(
            TypImportu.Towary, [new("tw_Symbol", "Symbol")], plik, ExportFormat.Csv));
        Assert.False(File.Exists(plik));
    }
}

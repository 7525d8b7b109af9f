using System.Globalization;
using System.Reflection;
using ClosedXML.Excel;
using SubiektGTTools.Core;
using SubiektGTTools.Domain.Models;

namespace SubiektGTTools.Platforma;

/// <summary>Wiersz arkusza (numer jak w Excelu) i rekord z niego odczytany.</summary>
public record WierszArkusza(int Numer, ProcessedRecord Rekord);

/// <summary>
/// Czyta pierwszy arkusz pliku .xlsx: wiersz 1 to nagłówki, każdy następny niepusty wiersz daje
/// jeden ProcessedRecord. Nagłówek równy Pole lub Nazwie pola katalogu (bez względu na wielkość
/// liter) wypełnia właściwość o nazwie Pole; równy nazwie pola rozszerzonego — PolaRozszerzoneById;
/// pozostałe kolumny są pomijane. Pusta komórka zostawia właściwość nieustawioną, wartość, której
/// nie da się zamienić na typ właściwości, także — z uwagą w WynikUwagi.
/// </summary>
public static class ArkuszImportu
{
    public static List<WierszArkusza> Wczytaj(string sciezka, IEnumerable<SubiektField> pola, IEnumerable<ExtendedFieldDef> rozszerzone)
    {
        using var wb = new XLWorkbook(sciezka);
        var ws = wb.Worksheets.First();
        var ostatniaKolumna = ws.LastColumnUsed()?.ColumnNumber() ?? 0;

        // Kolumna → właściwość rekordu albo pole rozszerzone (pwp_Id).
        var wlasciwosci = new Dictionary<int, PropertyInfo>();
        var rozszerzoneKolumny = new Dictionary<int, int>();
        for (var c = 1; c <= ostatniaKolumna; c++)
        {
            var naglowek = ws.Cell(1, c).GetString().Trim();
            if (naglowek.Length == 0) continue;
            var pole = pola.FirstOrDefault(p => string.Equals(p.Pole, naglowek, StringComparison.OrdinalIgnoreCase)
                                             || string.Equals(p.Nazwa, naglowek, StringComparison.OrdinalIgnoreCase));
            var wlasciwosc = pole is null ? null : typeof(ProcessedRecord).GetProperty(pole.Pole);
            if (wlasciwosc is not null) { wlasciwosci[c] = wlasciwosc; continue; }
            var def = rozszerzone.FirstOrDefault(d => string.Equals(d.Nazwa, naglowek, StringComparison.OrdinalIgnoreCase));
            if (def is not null) rozszerzoneKolumny[c] = def.PwpId;
        }

        var wynik = new List<WierszArkusza>();
        var ostatniWiersz = ws.LastRowUsed()?.RowNumber() ?? 1;
        for (var r = 2; r <= ostatniWiersz; r++)
        {
            if (ws.Row(r).IsEmpty()) continue;
            var rekord = new ProcessedRecord();
            foreach (var (c, wlasciwosc) in wlasciwosci)
            {
                var tekst = Tekst(ws.Cell(r, c));
                if (tekst.Length == 0) continue;
                var wartosc = Zamien(tekst, wlasciwosc.PropertyType);
                if (wartosc is null)
                    rekord.WynikUwagi += $"{ws.Cell(1, c).GetString().Trim()}: nieprawidłowa wartość '{tekst}',";
                else
                    wlasciwosc.SetValue(rekord, wartosc);
            }
            foreach (var (c, pwpId) in rozszerzoneKolumny)
            {
                var tekst = Tekst(ws.Cell(r, c));
                if (tekst.Length > 0) rekord.PolaRozszerzoneById[pwpId] = tekst;
            }
            wynik.Add(new WierszArkusza(r, rekord));
        }
        return wynik;
    }

    /// <summary>
    /// Pola do arkuszy bez katalogu (składniki kompletów, pozycje dokumentów): nagłówki to nazwy
    /// właściwości ProcessedRecord o podanych przedrostkach.
    /// </summary>
    public static List<SubiektField> PolaRekordu(params string[] nazwyLubPrzedrostki)
        => typeof(ProcessedRecord).GetProperties()
            .Where(p => nazwyLubPrzedrostki.Any(n => p.Name.StartsWith(n, StringComparison.Ordinal)))
            .Select(p => new SubiektField(p.Name, p.Name))
            .ToList();

    private static string Tekst(IXLCell komorka)
    {
        var v = komorka.Value;
        if (v.IsNumber) return v.GetNumber().ToString(CultureInfo.InvariantCulture);
        if (v.IsBoolean) return v.GetBoolean() ? "1" : "0";
        return komorka.GetString().Trim();
    }

    /// <summary>Tekst na typ właściwości; null, gdy się nie da.</summary>
    private static object? Zamien(string tekst, Type typ)
    {
        typ = Nullable.GetUnderlyingType(typ) ?? typ;
        if (typ == typeof(string)) return tekst;
        if (typ == typeof(decimal))
            return decimal.TryParse(tekst.Replace(" ", "").Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : null;
        if (typ == typeof(int))
            return int.TryParse(tekst, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : null;
        if (typ == typeof(bool))
            return tekst.ToUpperInvariant() switch
            {
                "TAK" or "1" or "TRUE" => true,
                "NIE" or "0" or "FALSE" => false,
                _ => null
            };
        return null;
    }
}

using SubiektGTTools.Domain.Models;

using Serilog;

namespace SubiektGTTools.Infrastructure.Sfera;

/// <summary>
/// Import rekordów ProcessedRecord do Subiekt GT Sfera.
/// </summary>
public partial class TowaryImporter
{
    /// <summary>
    /// Ustawia ceny dla 10 poziomów cen na podstawie wartości z rekordu.
    /// 
    /// Dopasowanie *pozycji kolumnowej* do konkretnego poziomu cenowego Subiekta odbywa się
    /// przez identyfikator ceny (Ceny[i].Id); gdy jest niedostępny, przyjmowana jest kolejność.
    /// </summary>
    private static void ApplyCeny(dynamic tw, ProcessedRecord t)
    {
        // wartości z rekordu w kolejności pozycji kolumnowych (Ceny[1..10]).
        var poziomy = new (decimal netto, decimal zysk, decimal narzut, decimal marza, decimal brutto)[]
        {
            default, // indeks 0 nieużywany
            (t.tc_CenaNetto1,  t.tc_Zysk1,  t.tc_Narzut1,  t.tc_Marza1,  t.tc_CenaBrutto1),
            (t.tc_CenaNetto2,  t.tc_Zysk2,  t.tc_Narzut2,  t.tc_Marza2,  t.tc_CenaBrutto2),
            (t.tc_CenaNetto3,  t.tc_Zysk3,  t.tc_Narzut3,  t.tc_Marza3,  t.tc_CenaBrutto3),
            (t.tc_CenaNetto4,  t.tc_Zysk4,  t.tc_Narzut4,  t.tc_Marza4,  t.tc_CenaBrutto4),
            (t.tc_CenaNetto5,  t.tc_Zysk5,  t.tc_Narzut5,  t.tc_Marza5,  t.tc_CenaBrutto5),
            (t.tc_CenaNetto6,  t.tc_Zysk6,  t.tc_Narzut6,  t.tc_Marza6,  t.tc_CenaBrutto6),
            (t.tc_CenaNetto7,  t.tc_Zysk7,  t.tc_Narzut7,  t.tc_Marza7,  t.tc_CenaBrutto7),
            (t.tc_CenaNetto8,  t.tc_Zysk8,  t.tc_Narzut8,  t.tc_Marza8,  t.tc_CenaBrutto8),
            (t.tc_CenaNetto9,  t.tc_Zysk9,  t.tc_Narzut9,  t.tc_Marza9,  t.tc_CenaBrutto9),
            (t.tc_CenaNetto10, t.tc_Zysk10, t.tc_Narzut10, t.tc_Marza10, t.tc_CenaBrutto10),
        };

        // które poziomy ustawiono, a których nie (brak nazwy w parametrach Subiekta)
        var ustawione = new HashSet<int>();

        // identyfikator poziomu ceny ==> indeks kolumny
        int liczba = (int)tw.Ceny.Liczba;
        for (int i = 1; i <= liczba; i++)
        {
            dynamic cena = tw.Ceny[i];
            int colIndex;
            try
            {
                colIndex = Convert.ToInt32(cena.Id);
            }
            catch (Exception ex)
            {
                // The position can collide with an Id read for another level; the duplicate check
                // below handles that.
                colIndex = i; // identyfikator niedostępny — poziom według kolejności
                Log.Warning(ex, "Ceny[{I}].Id niedostępne — poziom według kolejności", i);
            }

            // Add() returns false for a column already set, so when two levels resolve to the same
            // column (e.g. a fallback index equal to another level's Id) only the first one gets
            // the values. Ids outside 1..10 are skipped and reported below.
            if (colIndex >= 1 && colIndex <= 10 && ustawione.Add(colIndex))
            {
                var p = poziomy[colIndex];
                ApplyCena(cena, p.netto, p.zysk, p.narzut, p.marza, p.brutto);
            }
        }

        // poziomy z niezerową wartością w kolumnie, których Subiekt nie używa - informacja
        for (int col = 1; col <= 10; col++)
        {
            var p = poziomy[col];
            if (!ustawione.Contains(col)
                && (p.netto != 0 || p.zysk != 0 || p.narzut != 0 || p.marza != 0 || p.brutto != 0))
            {
                // One note is added per skipped column, each ending with a comma, and it is
                // appended to any text already in WynikUwagi.
                t.WynikUwagi += $"cena {col} pominięta: Subiekt nie używa tego poziomu cen (brak nazwy w parametrach),";
            }
        }
    }
    
    private static void ApplyCena(dynamic cena, decimal netto, decimal zysk, decimal narzut, decimal marza, decimal brutto)
    {
        // Zero means "not given" in the record, so it never overwrites an existing value, and a
        // price cannot be set to 0 here.
        if (netto != 0) cena.Netto = netto;
        if (zysk != 0) cena.Zysk = zysk;
        if (narzut != 0) cena.Narzut = narzut;
        // Only margins below 100 are written; 100 or more is ignored, and a negative value is
        // still written.
        if (marza != 0 && marza < 100)
            cena.Marza = marza;
        if (brutto != 0) cena.Brutto = brutto;
    }
    
    /// <summary>
    /// Ustawia pole własne towaru (Pole1..Pole8), przycinając wartość do 50 znaków.
    /// </summary>
    private static void SetPole(dynamic tw, string pole, string wartosc)
    {
        if (wartosc == null) return;
        // Values longer than 50 chars are cut, e.g. 60 chars keep the first 50.
        var trim = wartosc.Length > 50 ? wartosc.Substring(0, 50) : wartosc;
        // An unknown field name is ignored without an error.
        switch (pole)
        {
            case "Pole1": tw.Pole1 = trim; return;
            case "Pole2": tw.Pole2 = trim; return;
            case "Pole3": tw.Pole3 = trim; return;
            case "Pole4": tw.Pole4 = trim; return;
            case "Pole5": tw.Pole5 = trim; return;
            case "Pole6": tw.Pole6 = trim; return;
            case "Pole7": tw.Pole7 = trim; return;
            case "Pole8": tw.Pole8 = trim; return;
        }
    }

    private static bool CzyMagicznaWartoscPusta(string v)
    {
        // v must not be null. The match ignores case and surrounding spaces, so " clear " counts.
        var s = v.Trim();
        return string.Equals(s, "NULL", StringComparison.OrdinalIgnoreCase)
            || string.Equals(s, "USUŃ", StringComparison.OrdinalIgnoreCase)
            || string.Equals(s, "CLEAR", StringComparison.OrdinalIgnoreCase)
            || string.Equals(s, "DELETE", StringComparison.OrdinalIgnoreCase)
            || string.Equals(s, "RESET", StringComparison.OrdinalIgnoreCase);
    }

    private static readonly char[] SeparatoryKodow = new char[] { ',', ';', '|', '\n', '\r', '\t' };
}

/*
 * Switches a product's Aktywny flag according to its tw_Zablokowany value and writes its
 * additional barcodes through the dynamic product object. Each failure is caught, appended to
 * WynikUwagi and logged as a warning, so the import goes on.
 */
using SubiektGTTools.Domain.Models;
using Serilog;

namespace SubiektGTTools.Infrastructure.Sfera;

public partial class TowaryImporter
{
    /// <summary>
    /// Włącza towar (Aktywny = true), gdy rekord ma ustawione <c>tw_Zablokowany</c>.
    /// </summary>
    private static void UstawAktywnyNaPoczatku(dynamic tw, ProcessedRecord towar)
    {
        // Only an explicit true goes on; false or null leaves the flag untouched.
        if (towar.tw_Zablokowany != true) return;
        try
        {
            if (!(bool)tw.Aktywny)
                tw.Aktywny = true;
        }
        catch (Exception ex)
        {
            towar.WynikUwagi += "Aktywny,";
            Log.Warning(ex, "Aktywny (włączanie)");
        }
    }

    /// <summary>
    /// Ustawia Aktywny=FALSE jako ostatni krok importu towaru.
    /// </summary>
    private static void UstawNieaktywnyNaKoncu(dynamic tw, ProcessedRecord towar)
    {
        // Only an explicit false goes on; true or null leaves the product as it is.
        if (towar.tw_Zablokowany != false) return;
        try
        {
            if (!(bool)tw.Aktywny) return;
            tw.Aktywny = false;
            // The flag is read back because the assignment can silently fail to take effect, and
            // that case is reported rather than thrown.
            if ((bool)tw.Aktywny)
                towar.WynikUwagi += "Aktywny: towar jest na stanie, Subiekt nie pozwala go wyłączyć,";
        }
        catch (Exception ex)
        {
            towar.WynikUwagi += "Aktywny,";
            Log.Warning(ex, "Aktywny (wyłączanie)");
        }
    }

    /// <summary>
    /// Zapisuje kody kreskowe jako "kody dodatkowe" (<c>KodyKreskowe</c>). Kody dłuższe
    /// niż 20 znaków są pomijane z uwagą; magiczna wartość pusta czyści listę kodów.
    /// </summary>
    private static void PiszKodyDodatkowe(dynamic tw, ProcessedRecord towar, bool zastap)
    {
        string txt = towar.tw_KodyDodatkowe;
        dynamic kody = tw.KodyKreskowe;
        bool czyszczenie = CzyMagicznaWartoscPusta(txt);
        // The clearing value and replace mode both remove every existing code first, but only
        // clearing stops there.
        if (czyszczenie || zastap)
        {
            try
            {
                // Element(1) is removed each time because the collection is 1-based and shrinks,
                // so the loop runs until Liczba reaches 0.
                while ((int)kody.Liczba > 0)
                    kody.Element(1).Usun();
            }
            catch (Exception ex)
            {
                towar.WynikUwagi += "usuwanie kodów dodatkowych,";
                Log.Warning(ex, "Usuwanie kodów dodatkowych");
            }
            if (czyszczenie)
                return;
        }
        // Case-insensitive, and it also holds the primary code, so an input "abc" is skipped when
        // "ABC" already exists.
        HashSet<string> istniejace = new(StringComparer.OrdinalIgnoreCase);
        try
        {
            int liczba = (int)kody.Liczba;
            for (int i = 1; i <= liczba; i++)
            {
                string kodIstniejacy = kody.Element(i).Kod?.ToString();
                if (!string.IsNullOrWhiteSpace(kodIstniejacy)) istniejace.Add(kodIstniejacy.Trim());
            }
            string podstawowy = kody.Podstawowy?.ToString();
            if (!string.IsNullOrWhiteSpace(podstawowy)) istniejace.Add(podstawowy.Trim());
        }
        catch (Exception ex) { Log.Warning(ex, "Odczyt kodów kreskowych towaru"); }
        foreach (string kod in txt.Split(SeparatoryKodow, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // Add also filters repeats within the input, so each code is checked and reported
            // once.
            if (!istniejace.Add(kod)) continue;
            // The length is checked only after the duplicate filter.
            if (kod.Length > 20)
            {
                towar.WynikUwagi += $"kod dodatkowy {kod} za długi (maks. 20 znaków),";
                continue;
            }
            try { kody.Dodaj(kod); }
            catch (Exception ex) { towar.WynikUwagi += $"kod dodatkowy {kod},"; Log.Warning(ex, "Kod dodatkowy {Kod}", kod); }
        }
    }
}

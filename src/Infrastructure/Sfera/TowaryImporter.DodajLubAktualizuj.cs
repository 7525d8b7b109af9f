/*
 * Finds a product that already exists by the chosen import key, using a Dapper query on the Sfera
 * connection. It then either updates the loaded record or adds a new one through the dynamic
 * towary collection, and PiszTowar writes the fields in both cases. The outcome is stored on the
 * ProcessedRecord instead of being thrown.
 */
using Dapper;
using SubiektGTTools.Domain.Models;
using Serilog;

namespace SubiektGTTools.Infrastructure.Sfera;

/// <summary>
/// Logika importu i aktualizacji towarów do Subiekta GT.
/// </summary>
public partial class TowaryImporter
{
    /// <summary>
    /// Sets WynikPomin and WynikUwagi when a row is skipped; any exception becomes WynikSukces
    /// false with a described error.
    /// </summary>
    public void DodajLubAktualizujTowar(
        dynamic towary,
        ProcessedRecord towar,
        KluczImportu klucz,
        IstniejacyRekordZachowanie zachowanie,
        CleanupOptions? opcje = null,
        bool zakladajNowe = true)
    {
        try
        {
            int? twId = null;
            var conn = _sferaService.Connection;

            // All eight flags are false, so a call without options does no cleanup.
            opcje ??= new CleanupOptions(false, false, false, false, false, false, false, false);

            // With no connection, twId stays null, so the row goes down the new-product path, or
            // is skipped when zakladajNowe is false.
            if (conn != null)
            {
                // A blank barcode or symbol, or an id of 0 or less, gives null and is treated as
                // not found. Only the barcode is trimmed before the lookup.
                twId = klucz switch
                {
                    KluczImportu.KodKreskowy when !string.IsNullOrWhiteSpace(towar.tw_PodstKodKresk) =>
                        conn.QueryFirstOrDefault<int?>("SELECT tw_Id FROM tw__Towar WHERE tw_PodstKodKresk = @v", new { v = towar.tw_PodstKodKresk.Trim() }),
                    KluczImportu.SymbolTowaru when !string.IsNullOrWhiteSpace(towar.tw_Symbol) =>
                        conn.QueryFirstOrDefault<int?>("SELECT tw_Id FROM tw__Towar WHERE tw_Symbol = @v", new { v = towar.tw_Symbol }),
                    KluczImportu.IdTowaru when towar.tw_Id > 0 =>
                        conn.QueryFirstOrDefault<int?>("SELECT tw_Id FROM tw__Towar WHERE tw_Id = @v", new { v = towar.tw_Id }),
                    _ => null
                };
            }

            if (twId != null)
            {
                if (zachowanie == IstniejacyRekordZachowanie.PomijWiersz)
                {
                    towar.WynikPomin = true;
                    towar.WynikUwagi = "Pominięto (już istnieje)";
                    return;
                }

                var t = towary.Wczytaj(twId.Value);

                // A null tw_Zablokowany counts as false. An inactive product is then skipped
                // unless the row sets it as blocked.
                if ((towar.tw_Zablokowany ?? false) == false && !(bool)t.Aktywny)
                {
                    try
                    {
                        // Errors while closing are swallowed so the skip result below is still
                        // recorded.
                        t.Zamknij();
                    }
                    catch
                    {
                    }

                    towar.WynikPomin = true;
                    towar.WynikUwagi = "Pominięto: towar nieaktywny, Subiekt nie pozwala go zmieniać. Aby go zaktualizować, wpisz w kolumnie Aktywny TAK.";
                    return;
                }

                // Runs before any removals and before PiszTowar, so the active state from the row
                // is set before the record is changed.
                UstawAktywnyNaPoczatku(t, towar);

                // Each cleanup loop keeps deleting Element(1) until Liczba reaches 0. For example,
                // three features mean three deletions of the first element. If a deletion fails,
                // the warning is logged, that collection's cleanup stops, and the import
                // continues.
                if (opcje.UsunCechyTowarow)
                {
                    try
                    {
                        while ((int)t.Cechy.Liczba > 0) t.Cechy.Element(1).Usun();
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Błąd usuwania cech towaru");
                    }
                }

                if (opcje.UsunZdjeciaTowarow)
                {
                    try
                    {
                        while ((int)t.Zdjecia.Liczba > 0) t.Zdjecia.Element(1).Usun();
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Błąd usuwania zdjęć towaru");
                    }
                }

                if (opcje.UsunKodyKreskowe)
                {
                    try
                    {
                        while ((int)t.KodyKreskowe.Liczba > 0) t.KodyKreskowe.Element(1).Usun();
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Błąd usuwania kodów kreskowych towaru");
                    }
                }

                if (opcje.UsunSkladnikiKompletu)
                {
                    try
                    {
                        while ((int)t.Skladniki.Liczba > 0) t.Skladniki.Element(1).Usun();
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Błąd usuwania składników kompletu");
                    }
                }

                if (opcje.UsunJednostkiMiar)
                {
                    try
                    {
                        while ((int)t.Miary.Liczba > 0) t.Miary.Element(1).Usun();
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Błąd usuwania jednostek miar towaru");
                    }
                }

                // Writes the row's fields over the loaded product after the chosen collections
                // have been emptied.
                PiszTowar(t, towar, opcje);
            }
            else
            {
                if (!zakladajNowe)
                {
                    towar.WynikPomin = true;
                    towar.WynikUwagi = "Pominięto (brak w bazie, nie zakładamy nowych)";
                    return;
                }

                // Rodzaj 0 means no type was given, so it defaults to 1 before Dodaj creates the
                // product.
                if (towar.tw_Rodzaj == 0) towar.tw_Rodzaj = 1; // towar magazynowy

                dynamic t = towary.Dodaj(towar.tw_Rodzaj);
                PiszTowar(t, towar, opcje);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "DodajLubAktualizujTowar {Symbol}", towar.tw_Symbol);
            // Any failure above, including a failed lookup, ends here and marks the row as failed
            // rather than stopping the import.
            towar.WynikSukces = false;
            towar.WynikUwagi = SferaBledy.Opisz(ex);
        }
    }
}

/*
 * Adds one component line to a kit item through a late-bound goods object and records the outcome
 * on the ProcessedRecord instead of throwing. It loads the kit by symbol, checks its Rodzaj, adds
 * the component with its quantity, then saves and closes it. Every failure sets WynikSukces to
 * false and puts a message in WynikUwagi.
 */
using SubiektGTTools.Domain.Models;
using Serilog;

namespace SubiektGTTools.Infrastructure.Sfera
{
    public class SkladnikiImporter
    {
        public void DodajSkladnik(dynamic towary, ProcessedRecord rec)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(rec.sk_SymbolKomplet)) { rec.WynikSukces = false; rec.WynikUwagi = "Brak symbolu kompletu"; return; }
                if (string.IsNullOrWhiteSpace(rec.sk_SymbolSkladnik)) { rec.WynikSukces = false; rec.WynikUwagi = "Brak symbolu składnika"; return; }

                dynamic komplet;
                try { komplet = towary.Wczytaj(rec.sk_SymbolKomplet); }
                catch (Exception ex) { rec.WynikSukces = false; rec.WynikUwagi = $"Nie znaleziono kompletu '{rec.sk_SymbolKomplet}': {ex.Message}"; return; }

                int rodzaj = (int)komplet.Rodzaj;
                // Only Rodzaj 8 is accepted; any other value closes the loaded object and reports
                // that value.
                if (rodzaj != 8)
                {
                    try { komplet.Zamknij(); } catch { }
                    rec.WynikSukces = false;
                    rec.WynikUwagi = $"'{rec.sk_SymbolKomplet}' nie jest kompletem (rodzaj={rodzaj})";
                    return;
                }

                try
                {
                    dynamic skl = komplet.Skladniki.Dodaj(rec.sk_SymbolSkladnik);
                    // A zero quantity becomes 1; negative values pass through unchanged.
                    skl.Ilosc = rec.sk_Ilosc == 0m ? 1m : rec.sk_Ilosc;
                    komplet.Zapisz();
                    komplet.Zamknij();
                    rec.WynikSukces = true;
                }
                catch (Exception exSkl)
                {
                    // Closes without saving; a failure to close is ignored so the original error
                    // is reported.
                    try { komplet.Zamknij(); } catch { }
                    rec.WynikSukces = false;
                    rec.WynikUwagi = $"Błąd dodawania składnika '{rec.sk_SymbolSkladnik}': {exSkl.Message}";
                    Log.Error(exSkl, "DodajSkladnik komplet={Komplet} skladnik={Skladnik}",
                        rec.sk_SymbolKomplet, rec.sk_SymbolSkladnik);
                }
            }
            catch (Exception ex)
            {
                // Errors outside the inner handlers, such as reading Rodzaj, go through SferaBledy
                // for readable text.
                rec.WynikSukces = false;
                rec.WynikUwagi = SferaBledy.Opisz(ex);
                Log.Error(ex, "SkladnikiImporter");
            }
        }
    }
}

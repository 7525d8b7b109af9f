/*
 * Adds a contractor record or updates an existing one through late-bound `dynamic` objects, and
 * records the outcome on the `ProcessedRecord`. `DodajLubAktualizujKontrahenta` uses Dapper on the
 * service's connection to find an existing id by the chosen import key. It then either skips the
 * row, loads the record (optionally clearing its features and phones), or creates a new one.
 * `PiszKontrahenta` copies each filled source value onto the object, trimming lengths and catching
 * most failures field by field, then saves and closes it. `WriteKntPole` and the extended-field
 * loop share the `MagicClear` word set, which turns a cell into an explicit clear.
 */
using Dapper;
using Serilog;
using SubiektGTTools.Application.Services;
using SubiektGTTools.Domain.Models;

namespace SubiektGTTools.Infrastructure.Sfera;

public class KontrahenciImporter
{
    /// <summary>
    /// Supplies the connection used only for the existing-record lookup; when `Connection` is null
    /// no lookup runs and every row goes to the new-record branch.
    /// </summary>
    private readonly IGtSferaService _sfera;
    /// <summary>
    /// Resolves contractor group names to ids inside `PiszKontrahenta`.
    /// </summary>
    private readonly ILookupService _lookup;
    /// <summary>
    /// Maps extended-field ids to definitions whose `Nazwa` is the key into `PoleWlasne`.
    /// </summary>
    private readonly IExtendedFieldsService _ext;

    public KontrahenciImporter(IGtSferaService sferaService, ILookupService lookupService, IExtendedFieldsService extendedFieldsService)
    {
        _sfera = sferaService;
        _lookup = lookupService;
        _ext = extendedFieldsService;
    }
    /// <summary>
    /// `kontrahenci` must offer `Wczytaj(id)` and `Dodaj()`. The result lands on `k`: `WynikPomin`
    /// for skips, `WynikSukces` from `PiszKontrahenta`, and notes in `WynikUwagi`. Any exception
    /// outside the per-field handlers sets `WynikSukces` false and replaces `WynikUwagi` with the
    /// `SferaBledy.Opisz` text.
    /// </summary>
    public void DodajLubAktualizujKontrahenta(dynamic kontrahenci, ProcessedRecord k, KluczImportu klucz, IstniejacyRekordZachowanie zachowanie, CleanupOptions? opcje = null, bool zakladajNowe = true)
    {
        
        // find existing by import key
        try
        {
            // Stays null when there is no connection, the key value is blank, or the query returns
            // no row.
            int? existingId = null;
            var conn = _sfera.Connection;
            if (conn != null)
            {
                // Symbol and Nip join the address table filtered on `adr_TypAdresu = 1`, while the
                // `Id` key reads its value from `adr_Symbol`. Nip strips hyphens and spaces on
                // both sides, so a stored "12-34 5" matches an imported "12345". A blank key value
                // falls through to null.
                existingId = klucz switch
                {
                    KluczImportu.Symbol when !string.IsNullOrWhiteSpace(k.adr_Symbol) =>
                        conn.QueryFirstOrDefault<int?>("SELECT TOP 1 kh_Id FROM kh__Kontrahent JOIN adr__Ewid ON adr_IdObiektu = kh_Id WHERE adr_TypAdresu = 1 AND kh_Symbol = @v", new { v = k.adr_Symbol }),
                    KluczImportu.Nip when !string.IsNullOrWhiteSpace(k.adr_Nip) =>
                        // usuwamy myślniki i spacje z bazy oraz ze zmiennej
                        conn.QueryFirstOrDefault<int?>("SELECT TOP 1 kh_Id FROM kh__Kontrahent JOIN adr__Ewid ON adr_IdObiektu = kh_Id WHERE adr_TypAdresu = 1 AND REPLACE(REPLACE(adr_NIP,'-',''),' ','') = REPLACE(REPLACE(@v,'-',''),' ','')", new { v = k.adr_Nip }),
                    KluczImportu.Id when !string.IsNullOrWhiteSpace(k.adr_Symbol) =>
                        conn.QueryFirstOrDefault<int?>("SELECT TOP 1 kh_Id FROM kh__Kontrahent WHERE kh_Id = @v", new { v = k.adr_Symbol }),
                    _ => null
                };
            }

            // Null, zero or a negative id all take the new-record branch.
            if (existingId is > 0)
            {
                // The skip returns before any write, so `WynikSukces` is left untouched.
                if (zachowanie == IstniejacyRekordZachowanie.Pomin)
                {
                    k.WynikPomin = true; k.WynikUwagi = "Pominięto (już istnieje)"; return;
                }

                var kontrahent = kontrahenci.Wczytaj(existingId.Value);

                // Cleanup contacts/features before updating
                opcje ??= new CleanupOptions(false, false, false, false, false, false, false, false);
                // A null `opcje` becomes all-false options, so no cleanup runs; only
                // `UsunCechyKlientow` and `UsunTelefonyKlientow` are read here.
                if (opcje.UsunCechyKlientow)
                {
                    try
                    {
                        // Element(1) is removed until Liczba reaches 0, so the collection is
                        // indexed from 1. A failure ends the loop with the remaining entries kept;
                        // it is logged as a warning and noted on the row.
                        while ((int)kontrahent.Cechy.Liczba > 0)
                            kontrahent.Cechy.Element(1).Usun(); // Usuń pierwszy element
                    }
                    catch (Exception exc) { k.WynikUwagi += "Usuwanie cech,"; Log.Warning(exc, "Błąd usuwania cech klienta"); }
                }
                // Clearing phones before `PiszKontrahenta` means the imported `adr_Telefon`
                // replaces the existing phones instead of being appended beside them.
                if (opcje.UsunTelefonyKlientow)
                {
                    try
                    {
                        // Same front-removal loop as for features; a failure keeps the remaining
                        // phones and adds a phone-specific note.
                        while ((int)kontrahent.Telefony.Liczba > 0)
                            kontrahent.Telefony.Element(1).Usun(); // Usuń pierwszy element
                    }
                    catch (Exception exc) { k.WynikUwagi += "Usuwanie telefonów,"; Log.Warning(exc, "Błąd usuwania telefonów klienta"); }
                }
                // Writes, saves and closes the loaded record, and sets `WynikSukces` itself.
                PiszKontrahenta(kontrahent, k);
            }
            else
            {
                // With `zakladajNowe` false the import only updates; unmatched rows are marked
                // skipped.
                if (!zakladajNowe)
                {
                    k.WynikPomin = true; k.WynikUwagi = "Pominięto (brak w bazie, nie zakładamy nowych)"; return;
                }

                // `Dodaj` yields a blank record that `PiszKontrahenta` fills, saves and closes.
                var nowy = kontrahenci.Dodaj();
                PiszKontrahenta(nowy, k);
            }
        }
        catch (Exception exc) { Log.Error(exc, "DodajLubAktualizujKontrahenta {Nazwa}", k.adr_Nazwa); k.WynikSukces = false; k.WynikUwagi = SferaBledy.Opisz(exc); }
    }

    // Values that mean "clear the field"
    private static readonly HashSet<string> MagicClear =
        new(StringComparer.OrdinalIgnoreCase) { "NULL", "USUŃ", "CLEAR", "DELETE", "RESET" };

    /// <summary>
    /// Only non-blank strings and non-null values are assigned, so an empty cell keeps whatever the
    /// record already holds. Assignments inside their own try/catch log a warning; only some of
    /// them also append a label to `WynikUwagi`. Failures in the other assignments, or in `Zapisz`
    /// or `Zamknij`, reach the outer catch.
    /// </summary>
    private void PiszKontrahenta(dynamic knt, ProcessedRecord k)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(k.adr_Symbol))
                knt.Symbol = k.adr_Symbol.Length > 20 ? k.adr_Symbol[..20] : k.adr_Symbol;

            // One name fills both fields: a 300-character name gives `NazwaPelna` its first 255
            // characters and `Nazwa` its first 51.
            if (!string.IsNullOrWhiteSpace(k.adr_Nazwa))
            {
                knt.NazwaPelna = k.adr_Nazwa.Length > 255 ? k.adr_Nazwa[..255] : k.adr_Nazwa;
                knt.Nazwa = k.adr_Nazwa.Length > 51 ? k.adr_Nazwa[..51] : k.adr_Nazwa;
            }
            // Runs after the block above, so a filled `adr_NazwaPelna` overrides the long name
            // taken from `adr_Nazwa`.
            if (!string.IsNullOrWhiteSpace(k.adr_NazwaPelna)) knt.NazwaPelna = k.adr_NazwaPelna.Length > 255 ? k.adr_NazwaPelna[..255] : k.adr_NazwaPelna;

            if (!string.IsNullOrWhiteSpace(k.adr_Nip))
            {
                // Stored as given, with any hyphens or spaces, cut to 20 characters; the Nip
                // lookup normalises both sides, so it still matches later.
                var nip = k.adr_Nip.Length > 20 ? k.adr_Nip[..20] : k.adr_Nip;
                try { knt.NIP = nip; }
                catch (Exception ex) { k.WynikUwagi += "NIP,"; Log.Warning(ex, "NIP"); }
            }

            if (!string.IsNullOrWhiteSpace(k.adr_Regon))
            {
                var regon = k.adr_Regon.Length > 20 ? k.adr_Regon[..20] : k.adr_Regon;
                try { knt.REGON = regon; }
                catch (Exception ex) { k.WynikUwagi += "REGON,"; Log.Warning(ex, "REGON"); }
            }

            if (!string.IsNullOrWhiteSpace(k.adr_Telefon))
            {
                var telefon = k.adr_Telefon.Length > 35 ? k.adr_Telefon[..35] : k.adr_Telefon;
                // Appends a phone; on an update without phone cleanup, the existing phones stay
                // alongside it.
                try { knt.Telefony.Dodaj(telefon); }
                catch (Exception ex) { k.WynikUwagi += "Telefon,"; Log.Warning(ex, "Telefon"); }
            }

            if (!string.IsNullOrWhiteSpace(k.adr_Email))
                knt.Email = k.adr_Email.Length > 255 ? k.adr_Email[..255] : k.adr_Email;

            if (!string.IsNullOrWhiteSpace(k.adr_Miejscowosc))
                knt.Miejscowosc = k.adr_Miejscowosc.Length > 40 ? k.adr_Miejscowosc[..40] : k.adr_Miejscowosc;

            if (!string.IsNullOrWhiteSpace(k.adr_Ulica))
                knt.Ulica = k.adr_Ulica.Length > 60 ? k.adr_Ulica[..60] : k.adr_Ulica;

            if (!string.IsNullOrWhiteSpace(k.adr_KodPocztowy))
            {
                // Postcode, house number and flat number failures are only logged, with no note on
                // the row.
                try { knt.KodPocztowy = k.adr_KodPocztowy; }
                catch (Exception ex) { Log.Warning(ex, "KodPocztowy"); }
            }

            if (!string.IsNullOrWhiteSpace(k.adr_NrDomu))
                try { knt.NrDomu = k.adr_NrDomu; } catch (Exception ex) { Log.Warning(ex, "NrDomu"); }

            if (!string.IsNullOrWhiteSpace(k.adr_NrLokalu))
                try { knt.NrLokalu = k.adr_NrLokalu; } catch (Exception ex) { Log.Warning(ex, "NrLokalu"); }

            // Person-name and PESEL failures, unlike the address parts above, are also noted in
            // `WynikUwagi`.
            if (!string.IsNullOrWhiteSpace(k.adr_Imie))           
                try { knt.OsobaImie = k.adr_Imie;    } catch (Exception ex) { k.WynikUwagi += "OsobaImie,";    Log.Warning(ex, "OsobaImie"); }

            if (!string.IsNullOrWhiteSpace(k.adr_Nazwisko))       
                try { knt.OsobaNazwisko = k.adr_Nazwisko; } catch (Exception ex) { k.WynikUwagi += "OsobaNazwisko,"; Log.Warning(ex, "OsobaNazwisko"); }

            if (!string.IsNullOrWhiteSpace(k.adr_PESEL))           
                try { knt.WlascicielPesel = k.adr_PESEL; } catch (Exception ex) { k.WynikUwagi += "PESEL,";    Log.Warning(ex, "PESEL"); }

            if (!string.IsNullOrWhiteSpace(k.adr_rachunek_numer))
            {
                try
                {
                    // A new bank account is added on every run; its name is set only when one is
                    // given.
                    dynamic nowy = knt.Rachunki.Dodaj();
                    nowy.Numer = k.adr_rachunek_numer;
                    if (!string.IsNullOrWhiteSpace(k.adr_rachunek_nazwa)) nowy.Nazwa = k.adr_rachunek_nazwa;
                }
                catch (Exception ex) { k.WynikUwagi += "Rachunek,"; Log.Warning(ex, "Rachunek"); }
            }

            if (!string.IsNullOrWhiteSpace(k.knt_WWW))
                try { knt.WWW = k.knt_WWW; } catch (Exception ex) { Log.Warning(ex, "WWW"); }

            if (!string.IsNullOrWhiteSpace(k.knt_Uwagi))
                try { knt.Uwagi = k.knt_Uwagi; } catch (Exception ex) { Log.Warning(ex, "Uwagi"); }

            if (!string.IsNullOrWhiteSpace(k.knt_Lokalizacja))    
                try { knt.Lokalizacja = k.knt_Lokalizacja; } catch (Exception ex) { Log.Warning(ex, "Lokalizacja"); }

            if (!string.IsNullOrWhiteSpace(k.knt_GaduGadu))
                try { knt.GaduGadu = k.knt_GaduGadu; } catch (Exception ex) { Log.Warning(ex, "GaduGadu"); }

            if (!string.IsNullOrWhiteSpace(k.knt_Skype))
                try { knt.Skype = k.knt_Skype; } catch (Exception ex) { Log.Warning(ex, "Skype"); }

            // These nullable flags are written whenever present, so an explicit false clears the
            // flag, whereas blank strings never clear anything.
            if (k.knt_Aktywny != null)
                try { knt.Aktywny = k.knt_Aktywny.Value; } catch (Exception ex) { Log.Warning(ex, "Aktywny"); }

            if (k.knt_CzynnyPodatnikVAT != null)
                try { knt.CzynnyPodatnikVAT = k.knt_CzynnyPodatnikVAT.Value; } catch (Exception ex) { Log.Warning(ex, "CzynnyPodatnikVAT"); }

            if (k.knt_Potencjalny != null)
                try { knt.Potencjalny = k.knt_Potencjalny.Value; } catch (Exception ex) { Log.Warning(ex, "Potencjalny"); }

            if (k.knt_OdbiorcaDetaliczny != null)
                try { knt.OdbiorcaDetaliczny = k.knt_OdbiorcaDetaliczny.Value; } catch (Exception ex) { Log.Warning(ex, "OdbiorcaDetaliczny"); }

            if (k.knt_MetodaKasowa != null)
                try { knt.MetodaKasowa = k.knt_MetodaKasowa.Value; } catch (Exception ex) { Log.Warning(ex, "MetodaKasowa"); }

            if (k.knt_Typ != null)
                try { knt.Typ = k.knt_Typ.Value; } catch (Exception ex) { Log.Warning(ex, "Typ"); }

            if (!string.IsNullOrWhiteSpace(k.knt_GrupaNazwa))
            {
                // An unresolved name leaves the group unchanged and adds "Grupa?," to the notes.
                var grupaId = _lookup.RozwiazGrupeKontrahenta(k.knt_GrupaNazwa);
                if (grupaId is not null)
                {
                    try { knt.GrupaId = grupaId.Value; }
                    catch (Exception exc) { Log.Warning(exc, "GrupaId"); }
                }
                else
                {
                    k.WynikUwagi += "Grupa?,";
                    Log.Warning("Nie znaleziono grupy kontrahenta: {Nazwa}", k.knt_GrupaNazwa);
                }
            }

            // Each of the eight numbered fields goes through `WriteKntPole`, which owns the
            // trimming, the clear words and the 50-character cut.
            WriteKntPole(knt, 1, k.knt_Pole1, k);
            WriteKntPole(knt, 2, k.knt_Pole2, k);
            WriteKntPole(knt, 3, k.knt_Pole3, k);
            WriteKntPole(knt, 4, k.knt_Pole4, k);
            WriteKntPole(knt, 5, k.knt_Pole5, k);
            WriteKntPole(knt, 6, k.knt_Pole6, k);
            WriteKntPole(knt, 7, k.knt_Pole7, k);
            WriteKntPole(knt, 8, k.knt_Pole8, k);
            
            if (!string.IsNullOrWhiteSpace(k.knt_AdrDostNazwa))
                try { knt.AdrDostNazwa = k.knt_AdrDostNazwa; } catch (Exception ex) { Log.Warning(ex, "AdrDostNazwa"); }

            if (!string.IsNullOrWhiteSpace(k.knt_AdrDostMiejscowosc))
                try { knt.AdrDostMiejscowosc = k.knt_AdrDostMiejscowosc; } catch (Exception ex) { Log.Warning(ex, "AdrDostMiejscowosc"); }

            if (!string.IsNullOrWhiteSpace(k.knt_AdrDostUlica))
                try { knt.AdrDostUlica = k.knt_AdrDostUlica; } catch (Exception ex) { Log.Warning(ex, "AdrDostUlica"); }

            if (!string.IsNullOrWhiteSpace(k.knt_AdrDostKodPocztowy))
                try { knt.AdrDostKodPocztowy = k.knt_AdrDostKodPocztowy; } catch (Exception ex) { Log.Warning(ex, "AdrDostKodPocztowy"); }

            if (!string.IsNullOrWhiteSpace(k.knt_AdrDostNrDomu))
                try { knt.AdrDostNrDomu = k.knt_AdrDostNrDomu; } catch (Exception ex) { Log.Warning(ex, "AdrDostNrDomu"); }

            if (!string.IsNullOrWhiteSpace(k.knt_AdrDostNrLokalu))
                try { knt.AdrDostNrLokalu = k.knt_AdrDostNrLokalu; } catch (Exception ex) { Log.Warning(ex, "AdrDostNrLokalu"); }

            // Consent flags follow the same present-means-write rule as the flags above.
            if (k.knt_CrmZgodaEmail is not null)
                try { knt.CrmZgodaEmail = k.knt_CrmZgodaEmail.Value; } catch (Exception ex) { Log.Warning(ex, "CrmZgodaEmail"); }

            if (k.knt_CrmZgodaMarketing is not null)
                try { knt.CrmZgodaMarketing = k.knt_CrmZgodaMarketing.Value; } catch (Exception ex) { Log.Warning(ex, "CrmZgodaMarketing"); }

            if (k.knt_CrmZgodaOsobowe is not null)
                try { knt.CrmZgodaOsobowe = k.knt_CrmZgodaOsobowe.Value; } catch (Exception ex) { Log.Warning(ex, "CrmZgodaOsobowe"); }

            if (!string.IsNullOrWhiteSpace(k.knt_FlagaNazwa))
                try { knt.FlagaNazwa = k.knt_FlagaNazwa; } catch (Exception ex) { Log.Warning(ex, "FlagaNazwa"); }

            if (!string.IsNullOrWhiteSpace(k.knt_FlagaKomentarz))
                try { knt.FlagaKomentarz = k.knt_FlagaKomentarz; } catch (Exception ex) { Log.Warning(ex, "FlagaKomentarz"); }

            // Unknown field ids are skipped silently. A null value or a clear word
            // (case-insensitive, so "usuń" works) writes an empty string. Other values are
            // trimmed, " abc " becoming "abc". A whitespace-only value trims to nothing and is not
            // written. Unlike the fixed fields, a null here clears the field.
            foreach (var (poleId, wartosc) in k.PolaRozszerzoneById)
            {
                var def = _ext.ZnajdzPoPwpIdKontrahenta(poleId);
                if (def is null) continue;
                try
                {
                    if (wartosc is null || MagicClear.Contains(wartosc))
                    {
                        knt.PoleWlasne[def.Nazwa] = "";
                    }
                    else
                    {
                        var trimmed = wartosc.Trim();
                        if (trimmed.Length > 0) knt.PoleWlasne[def.Nazwa] = trimmed;
                    }
                }
                catch (Exception ex)
                {
                    // The note names the failing field by its definition name.
                    k.WynikUwagi += $"{def.Nazwa},";
                    Log.Warning(ex, "PoleRozszerzone {N}", def.Nazwa);
                }
            }

            // `WynikSukces` turns true only after both save and close succeed; `WynikUwagi` may
            // still list fields that failed earlier.
            knt.Zapisz();
            knt.Zamknij();
            k.WynikSukces = true;
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Błąd PiszKontrahenta {Nazwa}", k.adr_Nazwa);
            k.WynikSukces = false;
            // Overwrites any per-field notes gathered so far with the description of this error.
            k.WynikUwagi = SferaBledy.Opisz(exc);
            // Close errors are swallowed so the original error stays the one reported.
            try { knt.Zamknij(); } catch { }
        }
    }
    /// <summary>
    /// Blank values are ignored. A trimmed value found in `MagicClear` becomes "", so " CLEAR "
    /// clears the field; any other value is trimmed and cut to 50 characters. An `nr` outside 1–8
    /// matches no case and writes nothing.
    /// </summary>
    private static void WriteKntPole(dynamic knt, int nr, string? value, ProcessedRecord k)
    {
        if (string.IsNullOrWhiteSpace(value)) return;
        var v = MagicClear.Contains(value.Trim()) ? "" : (value.Trim().Length > 50 ? value.Trim()[..50] : value.Trim());
        try
        {
            switch (nr)
            {
                case 1: knt.Pole1 = v; break;
                case 2: knt.Pole2 = v; break;
                case 3: knt.Pole3 = v; break;
                case 4: knt.Pole4 = v; break;
                case 5: knt.Pole5 = v; break;
                case 6: knt.Pole6 = v; break;
                case 7: knt.Pole7 = v; break;
                case 8: knt.Pole8 = v; break;
            }
        }
        catch (Exception exc)
        {
            // Failures are noted as "Pole" plus the number, e.g. "Pole3,".
            k.WynikUwagi += $"Pole{nr},";
            Log.Warning(exc, "Pole{Nr}", nr);
        }
    }      
}

/*
 * Copies one imported product record onto a late-bound product object field by field, then saves
 * and closes it. Most fields are written only when the source holds something (not null, not zero,
 * or true), and strings are cut to a fixed length first. Many writes sit in their own try block,
 * so a failure appends a label to WynikUwagi and logs a warning while the remaining fields are
 * still written. The steps run in a fixed order: UstawAktywnyNaPoczatku, the fields, ApplyCeny,
 * ResolveLookups, UstawNieaktywnyNaKoncu, Zapisz and Zamknij. Any exception that reaches the outer
 * catch marks the record as failed and still tries to close the object.
 */
using SubiektGTTools.Domain.Models;
using Serilog;

namespace SubiektGTTools.Infrastructure.Sfera;

public partial class TowaryImporter
{
    /// <summary>
    /// Because tw is dynamic, property and method names are resolved only at run time, so a bad
    /// name fails when that line runs and is caught like any other error. The result is reported
    /// through towar.WynikSukces and towar.WynikUwagi, not by a return value or a thrown exception.
    /// </summary>
    private void PiszTowar(dynamic tw, ProcessedRecord towar, CleanupOptions opcje)
    {
        try
        {
            // Runs before any field is written; its counterpart UstawNieaktywnyNaKoncu runs just
            // before Zapisz.
            UstawAktywnyNaPoczatku(tw, towar);

            // Symbol i symbol u dostawcy — maks. 20 znaków
            if (towar.tw_Symbol != null)
            {
                // A null symbol leaves the existing value alone, but an empty string is written. A
                // 25-character symbol keeps its first 20 characters.
                tw.Symbol = towar.tw_Symbol.Length > 20 ? towar.tw_Symbol[..20] : towar.tw_Symbol;
            }
            if (towar.tw_DostSymbol != null)
            {
                tw.SymbolUDostawcy = towar.tw_DostSymbol.Length > 20 ? towar.tw_DostSymbol[..20] : towar.tw_DostSymbol;
            }

            // NAZWA TOWARU
            // Max 50 znaków, usuń \n i \r, trim spacji
            if (towar.tw_Nazwa != null)
            {
                // The name is cut to 50 before line breaks are removed and spaces trimmed, so a
                // 50-character name ending in "\r\n" is stored with 48 characters or fewer.
                string nazwa = towar.tw_Nazwa.Length > 50 ? towar.tw_Nazwa[..50] : towar.tw_Nazwa;
                tw.Nazwa = nazwa.Replace("\n", "").Replace("\r", "").Trim();
            }

            // OPIS (varchar 250)
            if (towar.tw_Opis != null)
            {
                tw.Opis = towar.tw_Opis.Length > 250 ? towar.tw_Opis[..250] : towar.tw_Opis;
            }

            // STAWKA VAT — przypisywanie ID VAT-u sprzedaży
            if (towar.tw_Vat != 0)
            {
                // The cast drops any fractional part, so a rate of 8.5 is mapped as 8.
                int stawka = (int)towar.tw_Vat;
                // Only rates 8, 5 and 23 change SprzedazVatId. Any other non-zero rate writes back
                // the current value, leaving it unchanged.
                tw.SprzedazVatId = stawka switch
                {
                    8  => 100002,
                    5  => 8,
                    _  => stawka == 23 ? 100001 : tw.SprzedazVatId
                };
            }

            // KOD KRESKOWY
            // Wartość magiczna (`CzyMagicznaWartoscPusta`) czyści kod
            if (!string.IsNullOrWhiteSpace(towar.tw_PodstKodKresk))
            {
                // Whitespace-only codes are skipped by the guard above. A failure here only adds a
                // note, and the record carries on.
                try { tw.KodyKreskowe.Podstawowy = CzyMagicznaWartoscPusta(towar.tw_PodstKodKresk) ? "" : towar.tw_PodstKodKresk.Trim(); }
                catch (Exception ex) { towar.WynikUwagi += "Kod kreskowy,"; Log.Warning(ex, "Kod kreskowy"); }
            }

            // --- Kody Dodatkowe ---
            if (!string.IsNullOrWhiteSpace(towar.tw_KodyDodatkowe))
            {
                // Whether existing extra codes are replaced is decided by
                // opcje.ZastapKodyDodatkowe, which is passed through unchanged.
                PiszKodyDodatkowe(tw, towar, opcje.ZastapKodyDodatkowe);
            }

            // --- Jednostka miary podstawowa, sprzedaży i zakupu (maks. 10 znaków) ---
            // Przelicznik 0 zastępowany przez 1
            if (towar.tw_JednMiary != null) 
            {
                // Unlike the purchase and sale units, this write is not in its own try block, so a
                // failure here aborts the whole record through the outer catch.
                tw.Miary.Podstawowa = towar.tw_JednMiary.Length > 10 ? towar.tw_JednMiary.Substring(0, 10) : towar.tw_JednMiary;
            }

            try
            {
                if (towar.tw_SprzedazJm != null)
                {
                    // Obcinamy Jm sprzedaży
                    string jmSprzedazy = towar.tw_SprzedazJm.Length > 10 ? towar.tw_SprzedazJm.Substring(0, 10) : towar.tw_SprzedazJm;
                    // Dodaj returns the new unit entry, and its conversion factor is set on the
                    // next line. A failure in either step produces the same single note.
                    dynamic przeliczJmSprzedaz = tw.Miary.Dodaj(jmSprzedazy);
                    przeliczJmSprzedaz.Przelicznik = towar.tw_SprzedazJmPrzelicznik == 0 ? 1 : towar.tw_SprzedazJmPrzelicznik;
                }
            }
            catch (Exception ex) { towar.WynikUwagi += "jednostka miary sprzedaży,"; Log.Warning(ex, "JM sprzedaży"); }

            try
            {
                if (towar.tw_ZakupJm != null)
                {
                    // Obcinamy Jm zakupu
                    string jmZakupu = towar.tw_ZakupJm.Length > 10 ? towar.tw_ZakupJm.Substring(0, 10) : towar.tw_ZakupJm;
                    // Same pattern as the sale unit, with its own try block, so a failed purchase
                    // unit does not stop the remaining fields.
                    dynamic przeliczJmZakup = tw.Miary.Dodaj(jmZakupu);
                    przeliczJmZakup.Przelicznik = towar.tw_ZakupJmPrzelicznik == 0 ? 1 : towar.tw_ZakupJmPrzelicznik;
                }
            }
            catch (Exception ex) { towar.WynikUwagi += "jednostka miary zakupu,"; Log.Warning(ex, "JM zakupu"); }

            // --- Cena Netto Kartotekowa ---
            if (towar.tc_CenaNetto0 != 0)
            {
                // A zero price is never written, so the import cannot reset this price to 0.
                tw.CenaKartotekowa = towar.tc_CenaNetto0;
            }

            // Runs after CenaKartotekowa has been set.
            ApplyCeny(tw, towar);

            // --- Pola własne 1–8 ---
            SetPole(tw, "Pole1", towar.tw_Pole1);
            SetPole(tw, "Pole2", towar.tw_Pole2);
            SetPole(tw, "Pole3", towar.tw_Pole3);
            SetPole(tw, "Pole4", towar.tw_Pole4);
            SetPole(tw, "Pole5", towar.tw_Pole5);
            SetPole(tw, "Pole6", towar.tw_Pole6);
            SetPole(tw, "Pole7", towar.tw_Pole7);
            SetPole(tw, "Pole8", towar.tw_Pole8);

            // WWW (varchar 255)
            if (towar.tw_WWW != null)
            {
                // Truncated to 255 characters; an empty string is still written.
                tw.WWW = towar.tw_WWW.Length > 255 ? towar.tw_WWW.Substring(0, 255) : towar.tw_WWW;
            }

            // Cechy
            if (towar.tw_Cechy != null && _sferaService.Connection != null)
            {
                // Each id is trimmed and passed on its own. Empty segments, as in "1,,2", reach
                // ZwrocCeche as "". A failing id is noted with its untrimmed text, and the rest
                // are still added.
                var parts = towar.tw_Cechy.Split(',');
                foreach (var idStr in parts)
                {
                    try { tw.Cechy.Dodaj(ZwrocCeche(idStr.Trim(), _sferaService.Connection)); }
                    catch (Exception ex) { towar.WynikUwagi += "problem z cechą " + idStr + ","; Log.Warning(ex, "Cecha"); }
                }
            }
            
            // Id grupy
            if (!string.IsNullOrEmpty(towar.tw_Grupa) && _sferaService.Connection != null)
            {
                // Only the last segment of the path is used, so "A > B > C" resolves group "C".
                // This is not in its own try block, so a failed lookup aborts the record.
                var parts = towar.tw_Grupa.Split('>');
                var lastPart = parts[parts.Length - 1].Trim();
                tw.GrupaId = ZwrocGrupe(lastPart, _sferaService.Connection);
            }

            // --- Pola rozszerzone znane z definicji ---
            foreach (var (pwpId, wartosc) in towar.PolaRozszerzoneById)
            {
                // An unknown id is noted and skipped before the try block is reached.
                var def = _extendedFieldsService.ZnajdzPoPwpId(pwpId);
                if (def is null) { towar.WynikUwagi += $"PoleRozszerzone[pwp_Id={pwpId}] nieznane,"; continue; }
                try
                {
                    // A null or empty value leaves the field untouched, the empty-value marker
                    // clears it to "", and any other value is cut to 255 characters.
                    if (string.IsNullOrEmpty(wartosc)) continue;
                    if (CzyMagicznaWartoscPusta(wartosc))
                        tw.PoleWlasne[def.Nazwa] = "";
                    else
                    {
                        tw.PoleWlasne[def.Nazwa] = wartosc.Length > 255 ? wartosc[..255] : wartosc;
                    }
                }
                catch (Exception ex)
                {
                    towar.WynikUwagi += $"PoleRozszerzone[{def.Nazwa}],";
                    Log.Warning(ex, "PoleRozszerzone {Nazwa}", def.Nazwa);
                }
            }

            // --- TEKSTY ---
            if (towar.tw_Charakterystyka != null)
                tw.Charakterystyka = towar.tw_Charakterystyka;

            // Text fields are copied whole without truncation; only null is skipped, so an empty
            // string does overwrite.
            if (towar.tw_Uwagi != null)
                tw.Uwagi = towar.tw_Uwagi;

            // --- BOOLEANOWE I LICZBOWE ---

            try { if (towar.tw_CenaOtwarta) tw.CenaOtwarta = towar.tw_CenaOtwarta; }
            catch (Exception ex) { towar.WynikUwagi += "CenaOtwarta,"; Log.Warning(ex, "CenaOtwarta"); }

            // Each flag is written only when the source is true, so the import can switch flags on
            // but never off.
            try { if (towar.tw_SerwisAukcyjny) tw.DoSerwisuAukcyjnego = towar.tw_SerwisAukcyjny; }
            catch (Exception ex) { towar.WynikUwagi += "DoSerwisuAukcyjnego,"; Log.Warning(ex, "DoSerwisuAukcyjnego"); }

            try { if (towar.tw_SklepInternet) tw.DoSklepuInternetowego = towar.tw_SklepInternet; }
            catch (Exception ex) { towar.WynikUwagi += "DoSklepuInternetowego,"; Log.Warning(ex, "DoSklepuInternetowego"); }

            try { if (towar.tw_SprzedazMobilna) tw.DoSprzedazyMobilnej = towar.tw_SprzedazMobilna; }
            catch (Exception ex) { towar.WynikUwagi += "DoSprzedazyMobilnej,"; Log.Warning(ex, "DoSprzedazyMobilnej"); }

            try { if (towar.tw_KontrolaTW) tw.KontrolaTerminu = towar.tw_KontrolaTW; }
            catch (Exception ex) { towar.WynikUwagi += "KontrolaTerminu,"; Log.Warning(ex, "KontrolaTerminu"); }

            try { if (towar.tw_MechanizmPodzielonejPlatnosci) tw.MechanizmPodzielonejPlatnosci = towar.tw_MechanizmPodzielonejPlatnosci; }
            catch (Exception ex) { towar.WynikUwagi += "MechanizmPP,"; Log.Warning(ex, "MechanizmPP"); }

            try { if (towar.tw_OdwrotneObciazenie) tw.TowarObjetyOO = towar.tw_OdwrotneObciazenie; }
            catch (Exception ex) { towar.WynikUwagi += "TowarObjetyOO,"; Log.Warning(ex, "TowarObjetyOO"); }

            try { if (towar.tw_ObrotMarza) tw.ObrotMarza = towar.tw_ObrotMarza; }
            catch (Exception ex) { towar.WynikUwagi += "ObrotMarza,"; Log.Warning(ex, "ObrotMarza"); }

            // --- Akcyza ---
            try { if (towar.tw_Akcyza) tw.PodlegaAkcyzie = towar.tw_Akcyza; }
            catch (Exception ex) { towar.WynikUwagi += "PodlegaAkcyzie,"; Log.Warning(ex, "PodlegaAkcyzie"); }

            try { if (towar.tw_AkcyzaZaznacz) tw.ZaznaczajPodlegaAkcyzie = towar.tw_AkcyzaZaznacz; }
            catch (Exception ex) { towar.WynikUwagi += "ZaznaczajPodlegaAkcyzie,"; Log.Warning(ex, "ZaznaczajPodlegaAkcyzie"); }

            try { if (towar.tw_PrzezWartosc) tw.SprzedazPrzezWartosc = towar.tw_PrzezWartosc; }
            catch (Exception ex) { towar.WynikUwagi += "SprzedazPrzezWartosc,"; Log.Warning(ex, "SprzedazPrzezWartosc"); }

            try { if (towar.tw_JakPrzySp) tw.VatZakJakPrzySp = towar.tw_JakPrzySp; }
            catch (Exception ex) { towar.WynikUwagi += "VatZakJakPrzySp,"; Log.Warning(ex, "VatZakJakPrzySp"); }
            
            try { if (towar.tw_WagaEtykiet) tw.Wazony = towar.tw_WagaEtykiet; }
            catch (Exception ex) { towar.WynikUwagi += "Wazony,"; Log.Warning(ex, "Wazony"); }
            
            // Numeric fields are written only when non-zero, so an existing value can never be
            // reset to 0 here.
            try { if (towar.tw_CzasDostawy != 0) tw.CzasDostawy = towar.tw_CzasDostawy; }
            catch (Exception ex) { towar.WynikUwagi += "CzasDostawy,"; Log.Warning(ex, "CzasDostawy"); }

            try { if (towar.tw_DniWaznosc != 0) tw.DniWaznosci = towar.tw_DniWaznosc; }
            catch (Exception ex) { towar.WynikUwagi += "DniWaznosci,"; Log.Warning(ex, "DniWaznosci"); }

            try { if (towar.tw_PLU != 0) tw.PLU = towar.tw_PLU; }
            catch (Exception ex) { towar.WynikUwagi += "PLU,"; Log.Warning(ex, "PLU"); }

            try { if (towar.tw_AkcyzaKwota != 0) tw.KwotaAkcyzy = towar.tw_AkcyzaKwota; }
            catch (Exception ex) { towar.WynikUwagi += "KwotaAkcyzy,"; Log.Warning(ex, "KwotaAkcyzy"); }

            // --- Masa ---
            try { if (towar.tw_Masa != 0) tw.Masa = towar.tw_Masa; }
            catch (Exception ex) { towar.WynikUwagi += "Masa,"; Log.Warning(ex, "Masa"); }

            try { if (towar.tw_MasaNetto != 0) tw.MasaNetto = towar.tw_MasaNetto; }
            catch (Exception ex) { towar.WynikUwagi += "MasaNetto,"; Log.Warning(ex, "MasaNetto"); }
            
            try { if (towar.tw_Objetosc != 0) tw.Objetosc = towar.tw_Objetosc; }
            catch (Exception ex) { towar.WynikUwagi += "Objetosc,"; Log.Warning(ex, "Objetosc"); }

            // --- Stringowe ---
            try { if (towar.tw_PKWiU != null) tw.PKWiU = towar.tw_PKWiU.Length > 20 ? towar.tw_PKWiU[..20] : towar.tw_PKWiU; }
            catch (Exception ex) { towar.WynikUwagi += "PKWiU,"; Log.Warning(ex, "PKWiU"); }

            // Same 20-character limit as PKWiU.
            try { if (towar.tw_SWW != null) tw.SWW = towar.tw_SWW.Length > 20 ? towar.tw_SWW[..20] : towar.tw_SWW; }
            catch (Exception ex) { towar.WynikUwagi += "SWW,"; Log.Warning(ex, "SWW"); }
            
            try { if (towar.tw_KodTowaru != null) tw.IntrastatKodWgCN = towar.tw_KodTowaru.Length > 20 ? towar.tw_KodTowaru[..20] : towar.tw_KodTowaru; }
            catch (Exception ex) { towar.WynikUwagi += "IntrastatKodWgCN,"; Log.Warning(ex, "IntrastatKodWgCN"); }
            
            try { if (towar.tw_JednStanMin != null) tw.StanMinJm = towar.tw_JednStanMin.Length > 10 ? towar.tw_JednStanMin[..10] : towar.tw_JednStanMin; }
            catch (Exception ex) { towar.WynikUwagi += "StanMinJm,"; Log.Warning(ex, "StanMinJm"); }

            // --- Słowniki i aktywność ---
            ResolveLookups(tw, towar);
            // Runs after the lookups and after every field write, just before saving.
            UstawNieaktywnyNaKoncu(tw, towar);

            // WynikSukces becomes true only after both Zapisz and Zamknij succeed. An error in
            // either goes to the outer catch.
            tw.Zapisz();
            tw.Zamknij();
            towar.WynikSukces = true;
        }
        catch (Exception ex)
        {
            // The record's symbol is logged to show which product failed.
            Log.Error(ex, "Błąd DodajTowar {Symbol}", towar.tw_Symbol);
            towar.WynikSukces = false;
            // This replaces, rather than appends to, any notes gathered from earlier field
            // failures.
            towar.WynikUwagi = SferaBledy.Opisz(ex);
            // Errors from closing are swallowed, so the reported failure stays the original one.
            try { tw.Zamknij(); } catch { }
        }
    }
}

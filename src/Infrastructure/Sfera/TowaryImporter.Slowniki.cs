/*
 * Maps the symbols and names on an imported record onto ids and fields of a dynamic product
 * object. It also finds or creates feature and group dictionary rows, and clears a product's
 * feature links, over a SQL connection. ResolveLookups handles each optional field in its own try
 * block. A failure or unknown value on one field only appends a comma-terminated note to the
 * record's WynikUwagi, and logs a warning when an exception was thrown, while the remaining fields
 * are still set. ZwrocCeche and ZwrocGrupe return the id for a name, inserting a row and advancing
 * its counter in ins_ident when the name is absent.
 */
using Dapper;
using Serilog;
using SubiektGTTools.Application.Services;
using SubiektGTTools.Domain.Models;
using Microsoft.Data.SqlClient;

namespace SubiektGTTools.Infrastructure.Sfera
{
    public partial class TowaryImporter
    {
        /// <summary>
        /// Fields that are blank or whitespace on the record are skipped, so whatever the product
        /// object already holds for them stays unchanged. Notes accumulate in the order of the
        /// blocks below. For example, an unknown producer ABC plus a throwing purchase-VAT lookup
        /// yields "Producent[ABC] nieznany,ZakupVat,".
        /// </summary>
        private void ResolveLookups(dynamic tw, ProcessedRecord towar)
        {
            if (!string.IsNullOrWhiteSpace(towar.ProducentSymbol))
            {
                try
                {
                    // Producer, supplier and promotion fund all resolve through the same
                    // contractor lookup, so a single contractor symbol could fill any of the three
                    // ids.
                    int? kontrahentId = _lookupService.RozwiazKontrahenta(towar.ProducentSymbol);
                    if (kontrahentId.HasValue)
                        tw.ProducentId = kontrahentId.Value;
                    else
                        towar.WynikUwagi += $"Producent[{towar.ProducentSymbol}] nieznany,";
                }
                catch (Exception ex)
                {
                    // On an exception the note carries only the field name, without the symbol,
                    // and the exception detail goes to the warning log instead.
                    towar.WynikUwagi += "Producent,";
                    Log.Warning(ex, "Producent");
                }
            }

            if (!string.IsNullOrWhiteSpace(towar.DostawcaSymbol))
            {
                try
                {
                    int? kontrahentId = _lookupService.RozwiazKontrahenta(towar.DostawcaSymbol);
                    if (kontrahentId.HasValue)
                        tw.DostawcaId = kontrahentId.Value;
                    else
                        towar.WynikUwagi += $"Dostawca[{towar.DostawcaSymbol}] nieznany,";
                }
                catch (Exception ex)
                {
                    towar.WynikUwagi += "Dostawca,";
                    Log.Warning(ex, "Dostawca");
                }
            }

            if (!string.IsNullOrWhiteSpace(towar.FunduszSymbol))
            {
                try
                {
                    int? kontrahentId = _lookupService.RozwiazKontrahenta(towar.FunduszSymbol);
                    if (kontrahentId.HasValue)
                        tw.FunduszPromocjiId = kontrahentId.Value;
                    else
                        towar.WynikUwagi += $"Fundusz[{towar.FunduszSymbol}] nieznany,";
                }
                catch (Exception ex)
                {
                    towar.WynikUwagi += "Fundusz,";
                    Log.Warning(ex, "Fundusz");
                }
            }

            if (!string.IsNullOrWhiteSpace(towar.KrajPochodzeniaKod))
            {
                try
                {
                    // The country of origin is looked up by its code and stored as the Intrastat
                    // country id.
                    int? krajId = _lookupService.RozwiazKraj(towar.KrajPochodzeniaKod);
                    if (krajId.HasValue)
                        tw.IntrastatKrajPochodzeniaId = krajId.Value;
                    else
                        towar.WynikUwagi += $"Kraj[{towar.KrajPochodzeniaKod}] nieznany,";
                }
                catch (Exception ex)
                {
                    towar.WynikUwagi += "KrajPochodzenia,";
                    Log.Warning(ex, "KrajPochodzenia");
                }
            }

            if (!string.IsNullOrWhiteSpace(towar.SprzedazVatSymbol))
            {
                try
                {
                    // Sales and purchase VAT are resolved independently, so one record may get its
                    // sales rate set and a note for its purchase rate.
                    int? vatId = _lookupService.RozwiazVat(towar.SprzedazVatSymbol);
                    if (vatId.HasValue)
                        tw.SprzedazVatId = vatId.Value;
                    else
                        towar.WynikUwagi += $"SprzedazVat[{towar.SprzedazVatSymbol}] nieznany,";
                }
                catch (Exception ex)
                {
                    towar.WynikUwagi += "SprzedazVat,";
                    Log.Warning(ex, "SprzedazVat");
                }
            }

            if (!string.IsNullOrWhiteSpace(towar.ZakupVatSymbol))
            {
                try
                {
                    int? vatId = _lookupService.RozwiazVat(towar.ZakupVatSymbol);
                    if (vatId.HasValue)
                        tw.ZakupVatId = vatId.Value;
                    else
                        towar.WynikUwagi += $"ZakupVat[{towar.ZakupVatSymbol}] nieznany,";
                }
                catch (Exception ex)
                {
                    towar.WynikUwagi += "ZakupVat,";
                    Log.Warning(ex, "ZakupVat");
                }
            }

            if (!string.IsNullOrWhiteSpace(towar.RabatNazwa))
            {
                try
                {
                    int? rabatId = _lookupService.RozwiazRabat(towar.RabatNazwa);
                    if (rabatId.HasValue)
                        tw.RabatId = rabatId.Value;
                    else
                        towar.WynikUwagi += $"Rabat[{towar.RabatNazwa}] nieznany,";
                }
                catch (Exception ex)
                {
                    towar.WynikUwagi += "Rabat,";
                    Log.Warning(ex, "Rabat");
                }
            }

            if (!string.IsNullOrWhiteSpace(towar.ModelNazwa))
            {
                // The name is first written straight to Model. Only when that assignment throws is
                // the name resolved to an id and written to IdModel, so the model lookup and its
                // notes are reached only in that case.
                try { tw.Model = towar.ModelNazwa; }
                catch
                {
                    try
                    {
                        int? modelId = _lookupService.RozwiazModel(towar.ModelNazwa);
                        if (modelId.HasValue)
                            tw.IdModel = modelId.Value;
                        else
                            towar.WynikUwagi += $"Model[{towar.ModelNazwa}] nieznany,";
                    }
                    catch (Exception ex)
                    {
                        towar.WynikUwagi += "Model,";
                        Log.Warning(ex, "Model");
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(towar.KodWyrobuAkcyzowegoWartosc))
            {
                try
                {
                    int? kodId = _lookupService.RozwiazKodAkcyzowy(towar.KodWyrobuAkcyzowegoWartosc);
                    if (kodId.HasValue)
                        tw.IdKoduWyrobuAkcyzowego = kodId.Value;
                    else
                        towar.WynikUwagi += $"KodAkcyzowy[{towar.KodWyrobuAkcyzowegoWartosc}] nieznany,";
                }
                catch (Exception ex)
                {
                    towar.WynikUwagi += "KodAkcyzowy,";
                    Log.Warning(ex, "KodAkcyzowy");
                }
            }

            if (!string.IsNullOrWhiteSpace(towar.FlagaNazwa))
            {
                try
                {
                    // The flag comment is written only together with a non-blank flag name, so a
                    // comment on a record without a flag name is dropped.
                    tw.FlagaNazwa = towar.FlagaNazwa;
                    if (!string.IsNullOrWhiteSpace(towar.FlagaKomentarz))
                        tw.FlagaKomentarz = towar.FlagaKomentarz;
                }
                catch (Exception ex)
                {
                    towar.WynikUwagi += "Flaga,";
                    Log.Warning(ex, "Flaga");
                }
            }

            if (!string.IsNullOrWhiteSpace(towar.OznaczenieJpkVat))
            {
                try
                {
                    // The text designation is converted by a static helper on LookupService, not
                    // through the injected _lookupService instance.
                    tw.OznaczenieJpkVat = LookupService.OznaczenieJpkVatToBitmask(towar.OznaczenieJpkVat);
                }
                catch (Exception ex)
                {
                    towar.WynikUwagi += "OznaczenieJpkVat,";
                    Log.Warning(ex, "OznaczenieJpkVat");
                }
            }
        }

        /// <summary>
        /// Returns the id of the feature with exactly this name, creating it first when it is
        /// missing. The new id comes from the sl_CechaTw row of ins_ident. A stored 5 gives id 6
        /// and the counter becomes 6, while a stored 1 gives id 1 and the counter becomes 2. After
        /// the insert the row is re-read by name, so the value returned is the one actually stored.
        /// </summary>
        public int ZwrocCeche(string nazwaCechy, SqlConnection conn)
        {
            return conn.Query<int>(@"DECLARE @Znaleziona int = (SELECT ctw_Id FROM sl_CechaTw WHERE ctw_Nazwa = @Cecha_Nazwa)
IF (@Znaleziona IS NULL)
BEGIN
    INSERT INTO sl_CechaTw (ctw_Id,ctw_Nazwa)
    VALUES ((SELECT CASE WHEN MAX(ido_wartosc) = 1 THEN 1 ELSE MAX(ido_wartosc)+1 END FROM ins_ident WHERE ido_nazwa = 'sl_CechaTw'),@Cecha_Nazwa);
    UPDATE ins_ident SET ido_wartosc = (SELECT MAX(ido_wartosc)+1 FROM ins_ident WHERE ido_nazwa = 'sl_CechaTw') WHERE ido_nazwa = 'sl_CechaTw';
    SET @Znaleziona = (SELECT ctw_Id FROM sl_CechaTw WHERE ctw_Nazwa = @Cecha_Nazwa);
END
SELECT @Znaleziona;", new { Cecha_Nazwa = nazwaCechy }).FirstOrDefault();
        }

        /// <summary>
        /// Works like ZwrocCeche for product groups, but has no special case for a counter of 1. A
        /// stored 5 gives group id 6 and the counter becomes 6. A stored 1 gives id 2 and the
        /// counter becomes 2. grt_NrAnalityka is left NULL for new groups.
        /// </summary>
        public int ZwrocGrupe(string nazwaGrupy, SqlConnection conn)
        {
            return conn.Query<int>(@"DECLARE @Znaleziono int = (SELECT grt_Id FROM sl_GrupaTw WHERE grt_Nazwa = @Nazwa_Grupy);
IF (@Znaleziono IS NULL)
BEGIN
    INSERT INTO sl_GrupaTw (grt_Id,grt_Nazwa,grt_NrAnalityka)
    VALUES ((SELECT MAX(ido_wartosc)+1 FROM ins_ident WHERE ido_nazwa = 'sl_GrupaTw'),@Nazwa_Grupy,NULL);
    UPDATE ins_ident SET ido_wartosc = (SELECT MAX(ido_wartosc)+1 FROM ins_ident WHERE ido_nazwa = 'sl_GrupaTw') WHERE ido_nazwa = 'sl_GrupaTw';
    SET @Znaleziono = (SELECT grt_Id FROM sl_GrupaTw WHERE grt_Nazwa = @Nazwa_Grupy);
END
SELECT @Znaleziono;", new { Nazwa_Grupy = nazwaGrupy }).FirstOrDefault();
        }

        /// <summary>
        /// Removes every feature assignment of the given product from tw_CechaTw and leaves the
        /// sl_CechaTw dictionary untouched, so the product's features can be assigned again from
        /// scratch afterwards.
        /// </summary>
        public void OdpiszCechy(int idTowaru, SqlConnection conn)
        {
            conn.Execute("DELETE FROM tw_CechaTw WHERE cht_IdTowar = @Id_Towaru", new { Id_Towaru = idTowaru });
        }
    }
}

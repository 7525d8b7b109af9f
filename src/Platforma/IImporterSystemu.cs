/*
 * The window calls the per-row methods once for each sheet row. Document items instead go in as
 * one list, after ZnajdzNieistniejaceTowary has reported unknown products.
 */
using SubiektGTTools.Domain.Models;

namespace SubiektGTTools.Platforma;

/// <summary>
/// Zadania importu jednego systemu: towary, kontrahenci, składniki kompletów i pozycje dokumentów.
/// </summary>
public interface IImporterSystemu
{
    void ImportujTowar(ProcessedRecord rekord, KluczImportu klucz, IstniejacyRekordZachowanie zachowanie, CleanupOptions opcje, bool zakladajNowe);
    void ImportujKontrahenta(ProcessedRecord rekord, KluczImportu klucz, IstniejacyRekordZachowanie zachowanie, CleanupOptions opcje, bool zakladajNowe);
    void DodajSkladnikKompletu(ProcessedRecord rekord);
    /// <summary>
    /// Without an argument this lists 50 documents; the window calls it when the search phrase is
    /// empty.
    /// </summary>
    List<DokumentInfo> OstatnieDokumenty(int ile = 50);
    List<DokumentInfo> SzukajDokumentow(string fraza);
    List<string> ZnajdzNieistniejaceTowary(IEnumerable<string> identyfikatory, KluczImportu klucz);
    void DodajPozycjeDokumentu(int dokumentId, List<ProcessedRecord> pozycje, KluczImportu klucz);
    void WyczyscPamiec();
}

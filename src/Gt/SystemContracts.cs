/*
 * Adapts the import contract to the live connection by handing each call to a dedicated importer.
 * Product, contractor and kit-component calls first read the open connection object and pass its
 * product or contractor collection along. Document calls and cache clearing go to their helpers
 * without touching that connection. A second small class opens the help window.
 */
using SubiektGTTools.Domain.Models;
using SubiektGTTools.Features.Help;
using SubiektGTTools.Platforma;

namespace SubiektGTTools.Gt;

public class ImporterGt : IImporterSystemu
{
    private readonly Application.Services.IGtSferaService _sfera;
    private readonly Infrastructure.Sfera.TowaryImporter _towary;
    private readonly Infrastructure.Sfera.KontrahenciImporter _kontrahenci;
    private readonly Infrastructure.Sfera.DokumentyImporter _dokumenty;
    private readonly Infrastructure.Sfera.SkladnikiImporter _skladniki;
    private readonly Application.Services.ILookupService _slowniki;

    public ImporterGt(Application.Services.IGtSferaService sfera,
        Infrastructure.Sfera.TowaryImporter towary,
        Infrastructure.Sfera.KontrahenciImporter kontrahenci,
        Infrastructure.Sfera.DokumentyImporter dokumenty,
        Infrastructure.Sfera.SkladnikiImporter skladniki,
        Application.Services.ILookupService slowniki)
    {
        _sfera = sfera;
        _towary = towary;
        _kontrahenci = kontrahenci;
        _dokumenty = dokumenty;
        _skladniki = skladniki;
        _slowniki = slowniki;
    }

    /// <summary>
    /// Read again on every access, so each call uses whatever connection the service holds at that
    /// moment. Without one, it throws before any importer runs.
    /// </summary>
    private dynamic Subiekt => _sfera.Subiekt ?? throw new InvalidOperationException("Brak połączenia ze Sferą.");

    /// <summary>
    /// Subiekt is dynamic, so the Towary member is resolved only at run time.
    /// </summary>
    public void ImportujTowar(ProcessedRecord rekord, KluczImportu klucz, IstniejacyRekordZachowanie zachowanie, CleanupOptions opcje, bool zakladajNowe)
        => _towary.DodajLubAktualizujTowar(Subiekt.Towary, rekord, klucz, zachowanie, opcje, zakladajNowe);

    public void ImportujKontrahenta(ProcessedRecord rekord, KluczImportu klucz, IstniejacyRekordZachowanie zachowanie, CleanupOptions opcje, bool zakladajNowe)
        => _kontrahenci.DodajLubAktualizujKontrahenta(Subiekt.Kontrahenci, rekord, klucz, zachowanie, opcje, zakladajNowe);

    public void DodajSkladnikKompletu(ProcessedRecord rekord)
        => _skladniki.DodajSkladnik(Subiekt.Towary, rekord);

    /// <summary>
    /// The default of 50 is passed through unchanged.
    /// </summary>
    public List<DokumentInfo> OstatnieDokumenty(int ile = 50) => _dokumenty.OstatnieDokumenty(ile);
    public List<DokumentInfo> SzukajDokumentow(string fraza) => _dokumenty.SzukajDokumentow(fraza);
    public List<string> ZnajdzNieistniejaceTowary(IEnumerable<string> identyfikatory, KluczImportu klucz) => _dokumenty.ZnajdzNieistniejaceTowary(identyfikatory, klucz);
    public void DodajPozycjeDokumentu(int dokumentId, List<ProcessedRecord> pozycje, KluczImportu klucz) => _dokumenty.DodajPozycjeDokumentu(dokumentId, pozycje, klucz);
    /// <summary>
    /// Clears only the lookup cache; the connection and the importers are left as they are.
    /// </summary>
    public void WyczyscPamiec() => _slowniki.WyczyscCache();
}

public class PomocGt : IPomocSystemu
{
    /// <summary>
    /// Creates a fresh window on each call and blocks until the user closes it; Owner ties it to
    /// the caller's window.
    /// </summary>
    public void Pokaz(System.Windows.Window wlasciciel) => new HelpWindow { Owner = wlasciciel }.ShowDialog();
}

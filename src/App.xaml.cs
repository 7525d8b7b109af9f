/*
 * Supplies the Subiekt GT profile to the shared application base and registers the Sfera-backed
 * services in the dependency injection container.
 */
using Microsoft.Extensions.DependencyInjection;
using SubiektGTTools.Application.Services;
using SubiektGTTools.Platforma;
using SubiektTools.Core.Interfaces;

namespace SubiektGTTools;

public partial class App : AplikacjaBazowa
{
    /// <summary>
    /// Every value here is fixed text. The two colours are hex RGB strings.
    /// </summary>
    protected override ProfilAplikacji UtworzProfil() => new(
        Nazwa: "SubiektGT Tools",
        NaglowekOkna: "Subiekt GT",
        Program: "Subiekta GT", Typ: "GT", KolorAkcentu: "#FFC107",
        KolorNaglowka: "#1A237E", PrefiksMapowan: "SubiektGTTools",
        PrefiksWlaciwosci: "AB_GT_TOOLS", NazwaKonta: "SubiektGTTools",
        Opis: "Sfera to moduł Subiekta GT, przez który program zapisuje dane w Subiekcie tak, jakby wpisywał je operator.",
        Wskazowka: "Sprawdź, czy Subiekt GT jest zainstalowany na tym komputerze i ma aktywną Sferę.");

    protected override void RejestrujSystem(Microsoft.Extensions.DependencyInjection.IServiceCollection services)
    {
        // The single concrete SferaService instance that the two interface registrations below
        // resolve to.
        services.AddSingleton<SferaService>();
        // A factory that forwards to the concrete registration, so IGtSferaService and
        // ISferaService share one instance. Mapping each interface straight to SferaService would
        // create a separate singleton per interface.
        services.AddSingleton<IGtSferaService>(sp => sp.GetRequiredService<SferaService>());
        services.AddSingleton<ISferaService>(sp => sp.GetRequiredService<SferaService>());
        services.AddSingleton<IExtendedFieldsService, ExtendedFieldsService>();
        services.AddSingleton<ILookupService, LookupService>();
        services.AddSingleton<IExportDanychService, ExportDanychService>();
        services.AddSingleton<IKatalogPol, KatalogPolGt>();
        services.AddSingleton<IPomocSystemu, Gt.PomocGt>();
        // Transient importers give a new instance on each resolution, unlike the singletons above.
        services.AddTransient<Infrastructure.Sfera.TowaryImporter>();
        services.AddTransient<Infrastructure.Sfera.KontrahenciImporter>();
        services.AddTransient<Infrastructure.Sfera.DokumentyImporter>();
        services.AddTransient<Infrastructure.Sfera.SkladnikiImporter>();
        services.AddSingleton<IImporterSystemu, Gt.ImporterGt>();
    }
}

/*
 * Sets up the WPF application for one system. A subclass supplies the profile and registers its
 * services. Startup then builds the container and opens the main window with services taken from
 * it.
 */
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using SubiektTools.Core.Interfaces;

namespace SubiektGTTools.Platforma;

/// <summary>
/// Start programu wspólny dla systemów: profil z UtworzProfil, usługi z RejestrujSystem, potem
/// okno główne. Przy wyjściu połączenie ze Sferą jest zamykane.
/// </summary>
public abstract class AplikacjaBazowa : System.Windows.Application
{
    protected ServiceProvider? Uslugi { get; private set; }

    protected abstract ProfilAplikacji UtworzProfil();

    protected abstract void RejestrujSystem(IServiceCollection services);

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var profil = UtworzProfil();
        var services = new ServiceCollection();
        // The profile is registered before RejestrujSystem, so services registered there can take
        // it as a dependency.
        services.AddSingleton(profil);
        RejestrujSystem(services);
        Uslugi = services.BuildServiceProvider();

        MainWindow = new OknoGlowne(profil,
            Uslugi.GetRequiredService<ISferaService>(),
            Uslugi.GetRequiredService<IImporterSystemu>(),
            Uslugi.GetRequiredService<Application.Services.IExtendedFieldsService>(),
            Uslugi.GetRequiredService<IKatalogPol>(),
            Uslugi.GetRequiredService<Application.Services.IExportDanychService>(),
            Uslugi.GetRequiredService<IPomocSystemu>());
        MainWindow.Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Both calls are null-checked because Uslugi is null until the provider is built.
        // GetService is used so that a missing ISferaService does not throw on exit.
        Uslugi?.GetService<ISferaService>()?.Disconnect();
        Uslugi?.Dispose();
        base.OnExit(e);
    }
}

using SubiektGTTools.Core;

namespace SubiektGTTools.Application.Services;

/// <summary>
/// Definicje pól rozszerzonych towarów i kontrahentów oraz nazwy cen i pól własnych z bazy.
/// </summary>
public interface IExtendedFieldsService
{
    IReadOnlyList<ExtendedFieldDef> Pola { get; }
    IReadOnlyList<ExtendedFieldDef> PolaKontrahenci { get; }
    ExtendedFieldDef? ZnajdzPoPwpId(int pwpId);
    ExtendedFieldDef? ZnajdzPoPwpIdKontrahenta(int pwpId);
    void Wyczysc();
    Task<NazwyZBazy> WczytajNazwyAsync(CancellationToken ct = default);
    Task<IReadOnlyList<ExtendedFieldDef>> ZaladujDlaTowaruAsync(CancellationToken ct = default);
    Task<IReadOnlyList<ExtendedFieldDef>> ZaladujDlaKontrahentaAsync(CancellationToken ct = default);
}

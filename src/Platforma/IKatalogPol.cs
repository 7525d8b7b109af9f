using SubiektGTTools.Core;
using SubiektGTTools.Domain.Models;

namespace SubiektGTTools.Platforma;

/// <summary>
/// Pola, które import i eksport oferują dla towarów lub kontrahentów, z etykietami cen i pól
/// własnych wziętymi z bazy.
/// </summary>
public interface IKatalogPol
{
    IReadOnlyList<SubiektField> Pola(TypImportu typ, NazwyZBazy nazwy);
}

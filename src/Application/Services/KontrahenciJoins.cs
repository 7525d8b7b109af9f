/*
 * Each value is a distinct bit, so joins combine with OR; None selects no join.
 */
namespace SubiektGTTools.Application.Services;

[Flags]
internal enum KontrahenciJoins
{
    None = 0,
    AdrMain = 1 << 0,
    AdrDost = 1 << 1,
    GrupaKh = 1 << 2,
    Woj = 1 << 3,
    FormaP = 1 << 4,
    Rachunek = 1 << 5
}

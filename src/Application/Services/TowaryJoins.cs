/*
 * Single-bit flags combine with OR to request several joins at once; None (zero) requests none.
 */
namespace SubiektGTTools.Application.Services;

[Flags]
internal enum TowaryJoins
{
    None = 0,
    TwCena = 1 << 0,
    GrupaTw = 1 << 1,
    VatSp = 1 << 2,
    VatZak = 1 << 3,
    Rabat = 1 << 4,
    Producent = 1 << 5,
    Dostawca = 1 << 6
}

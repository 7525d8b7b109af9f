namespace SubiektGTTools.Domain.Models;

/// <summary>
/// Klucz, po którym import szuka istniejącego rekordu. Jedna wartość służy wszystkim importerom,
/// więc każda pozycja ma kilka nazw: symbol (0), kod kreskowy / NIP (1), identyfikator (2).
/// </summary>
public enum KluczImportu
{
    SymbolTowaru = 0,
    KodKreskowy = 1,
    IdTowaru = 2,

    Symbol = SymbolTowaru,
    ISymbol = SymbolTowaru,
    Nip = KodKreskowy,
    Kod = KodKreskowy,
    Id = IdTowaru,
    ITowar = IdTowaru
}

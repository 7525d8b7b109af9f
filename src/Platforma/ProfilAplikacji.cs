namespace SubiektGTTools.Platforma;

/// <summary>
/// Nazwy, kolory i teksty, którymi program przedstawia się dla danego systemu.
/// </summary>
public record ProfilAplikacji(
    string Nazwa,
    string NaglowekOkna,
    string Program,
    string Typ,
    string KolorAkcentu,
    string KolorNaglowka,
    string PrefiksMapowan,
    string PrefiksWlaciwosci,
    string NazwaKonta,
    string Opis,
    string Wskazowka);

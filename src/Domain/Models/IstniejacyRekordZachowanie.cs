namespace SubiektGTTools.Domain.Models;

/// <summary>
/// Co zrobić z wierszem, którego rekord już jest w bazie. Aktualizuj to wartość domyślna.
/// </summary>
public enum IstniejacyRekordZachowanie
{
    Aktualizuj = 0,
    PomijWiersz = 1,
    Pomin = PomijWiersz
}

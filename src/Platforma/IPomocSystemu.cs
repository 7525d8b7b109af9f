namespace SubiektGTTools.Platforma;

/// <summary>
/// Okno pomocy z opisem pól importu.
/// </summary>
public interface IPomocSystemu
{
    void Pokaz(System.Windows.Window wlasciciel);
}

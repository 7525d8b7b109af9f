namespace SubiektGTTools.Core;

/// <summary>
/// Nazwy poziomów cen i pól własnych z parametrów bazy (numer → nazwa). PoziomyCenJawne to
/// poziomy, które baza nazywa; null, gdy nie ma ich z czego wziąć.
/// </summary>
public record NazwyZBazy(
    IReadOnlyDictionary<int, string> PoziomyCen,
    IReadOnlyDictionary<int, string> PolaWlasneTowaru,
    IReadOnlyDictionary<int, string> PolaWlasneKontrahenta,
    IReadOnlySet<int>? PoziomyCenJawne)
{
    public static NazwyZBazy Brak { get; } = new(
        new Dictionary<int, string>(), new Dictionary<int, string>(), new Dictionary<int, string>(), null);
}

/*
 * Holds one document row and turns it into the domain list entry, replacing the numeric type code
 * with a short symbol. Skrot maps known codes to fixed symbols, and any other code becomes "#"
 * plus the number, so 7 gives "#7".
 */
using SubiektGTTools.Domain.Models;

namespace SubiektGTTools.Infrastructure.Sfera;

internal record DokumentGt(
    int    Id,
    string Numer,
    string DataWyst,
    string Magazyn,
    string Kontrahent,
    int    Typ,
    int    Status
)
{
    /// <summary>Typ → skrót dokumentu.</summary>
    public static string Skrot(int typ) => typ switch
    {
        1          =>  "FZ",
        2          =>  "FS",
        3          =>  "RZ",
        4          =>  "RS",
        5          => "KFZ",
        6          => "KFS",
        9          =>  "MM",
        10         =>  "PZ",
        11         =>  "WZ",
        12         =>  "PW",
        13         =>  "RW",
        14         =>  "ZW",
        15         =>  "ZD",
        16         =>  "ZK",
        21         =>  "PA",
        29         =>  "IW",
        35         => "ZPZ",
        36         => "ZWZ",
        51         =>  "TS",
        62         =>  "FM",
        67         => "KFM",
        72         =>  "ZM",
        _          =>  $"#{typ}",
    };

    /// <summary>
    /// Fields pass through in declaration order and only Typ is converted, so Typ 2 arrives as "FS"
    /// while Status stays numeric.
    /// </summary>
    public DokumentInfo DoListy() => new(Id, Numer, DataWyst, Magazyn, Kontrahent, Skrot(Typ), Status);
}

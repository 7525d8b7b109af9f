namespace SubiektGTTools.Core;

/// <summary>
/// Definicja pola rozszerzonego z pw_Pole.
/// </summary>
public class ExtendedFieldDef
{
    public int PwpId { get; set; }
    public string Pole { get; set; } = "";
    public string Nazwa { get; set; } = "";
    public int Typ { get; set; }
}

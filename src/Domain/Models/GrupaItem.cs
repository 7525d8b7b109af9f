/*
 * Group entry for the export filter; Id 0 stands for all groups.
 */
namespace SubiektGTTools.Domain.Models;

public class GrupaItem
{
    public int Id { get; set; }
    public string Nazwa { get; set; } = "";
}

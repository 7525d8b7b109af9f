/*
 * Immutable help entry with four init-only text fields, each defaulting to empty.
 */
namespace SubiektGTTools.Features.Help;

public sealed class FieldHelpItem
{
    public string Category { get; init; } = "";
    public string Name { get; init; } = "";
    public string Sql { get; init; } = "";
    public string Description { get; init; } = "";
}

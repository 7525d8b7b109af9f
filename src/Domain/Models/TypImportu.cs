/*
 * Chooses products or customers for the field catalog and for export; import uses it to pick the
 * product or customer catalog.
 */
namespace SubiektGTTools.Domain.Models;

public enum TypImportu
{
    Towary,
    Kontrahenci
}

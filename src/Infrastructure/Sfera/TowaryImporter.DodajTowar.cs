/*
 * Adds one processed record as a product through the shared add-or-update routine.
 */
using SubiektGTTools.Domain.Models;

namespace SubiektGTTools.Infrastructure.Sfera
{
    public partial class TowaryImporter
    {
        public void DodajTowar(dynamic towary, ProcessedRecord towar)
        {
            // Passing default key and existing-record behaviour lets callers skip choosing either.
            DodajLubAktualizujTowar(towary, towar, default(KluczImportu), default(IstniejacyRekordZachowanie));
        }
    }
}

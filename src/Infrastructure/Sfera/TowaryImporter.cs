/*
 * Stores three injected services in read-only fields, set once by the constructor, so every call
 * on one importer uses the same service instances.
 */
using SubiektGTTools.Application.Services;

namespace SubiektGTTools.Infrastructure.Sfera;

public partial class TowaryImporter
{
    private readonly IGtSferaService _sferaService;
    private readonly ILookupService _lookupService;
    private readonly IExtendedFieldsService _extendedFieldsService;

    /// <summary>
    /// Arguments are assigned as given, without null checks.
    /// </summary>
    public TowaryImporter(
        IGtSferaService sferaService,
        ILookupService lookupService,
        IExtendedFieldsService extendedFieldsService)
    {
        _sferaService = sferaService;
        _lookupService = lookupService;
        _extendedFieldsService = extendedFieldsService;
    }
}

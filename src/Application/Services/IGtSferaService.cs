using SubiektTools.Core.Interfaces;
using Microsoft.Data.SqlClient;

namespace SubiektGTTools.Application.Services;

/// <summary>
/// Subiekt GT-specific service with connection management and Sfera API access
/// </summary>
public interface IGtSferaService : ISferaService
{
    /// <summary>
    /// Connect to Subiekt GT
    /// </summary>
    bool Connect();

    /// <summary>
    /// Get current database connection
    /// </summary>
    SqlConnection? Connection { get; }

    /// <summary>
    /// Get Subiekt GT object for Sfera operations
    /// </summary>
    object? Subiekt { get; }
}

/*
 * Bundles an SQL expression string with a TowaryJoins and a KontrahenciJoins value.
 */
namespace SubiektGTTools.Application.Services;

/// <summary>
/// As a record, two instances are equal when all three components are equal.
/// </summary>
internal record FieldSqlInfo(string SqlExpr, TowaryJoins TJoins, KontrahenciJoins KJoins);

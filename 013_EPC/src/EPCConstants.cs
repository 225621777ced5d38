/*
 * Shared format values: header version, note text indexed by version, and extensions for header
 * and data files.
 */
namespace EPC;

internal class EPCConstants
{
    internal const int Version = 1;
    internal static readonly string[] Notes = ["Evergine Point Cloud format by Northwind Studio."];
    internal static readonly string MainExtension = "epc";
    internal static readonly string DataExtension = "epx";
}

/*
 * Result of comparing two versions: same, newer or older.
 */
namespace Typhoon.Features.Versioning;

public enum VersionComparison
{
    Same,
    Newer,
    Older
}

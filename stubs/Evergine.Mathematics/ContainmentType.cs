// Working replacement: result of a containment test, written from its callers.
namespace Evergine.Mathematics
{
    public enum ContainmentType
    {
        Disjoint,
        Contains,
        Intersects,
    }
}

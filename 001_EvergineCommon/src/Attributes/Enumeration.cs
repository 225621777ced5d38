namespace Evergine.Common.Attributes
{
    /// <summary>
    /// Marks a member edited as a choice among enumeration values.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property)]
    public class Enumeration : System.Attribute
    {
    }
}

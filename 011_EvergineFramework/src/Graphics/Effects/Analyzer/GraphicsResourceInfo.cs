/*
 * Holds the binding identity shared by every shader resource description: name, resource type,
 * slot and space, with binary output left to each subclass's Write. Equality is value-based over
 * those four fields. Equals(object), == and != all route to the virtual
 * Equals(GraphicsResourceInfo), so a subclass override that compares more fields applies through
 * every path.
 */
namespace Evergine.Framework.Graphics.Effects.Analyzer;

using System.IO;

public abstract class GraphicsResourceInfo
    : System.IEquatable<GraphicsResourceInfo>
{
    public string Name;
    public ResourceTypes Type;
    public int Slot;
    public int Space;

    public enum ResourceTypes
    {
        ConstantBuffer,
        Texture,
        Sampler,
        StructuredBuffer,
        UnorderedAccessBuffer,
    }

    public abstract void Write(BinaryWriter writer);

    public GraphicsResourceInfo(string name, string slot, string space, ResourceTypes type)
    {
        this.Name = name;
        // Null or empty text becomes 0, and so does the space below; any other text must be a
        // valid integer, or int.Parse throws FormatException.
        this.Slot = string.IsNullOrEmpty(slot) ? 0 : int.Parse(slot);
        this.Space = string.IsNullOrEmpty(space) ? 0 : int.Parse(space);
        this.Type = type;
    }

    public GraphicsResourceInfo(string name, int slot, int space, ResourceTypes type)
    {
        this.Name = name;
        this.Slot = slot;
        this.Space = space;
        this.Type = type;
    }

    public virtual bool Equals(GraphicsResourceInfo other)
    {
        if (other is null)
        {
            return false;
        }

        return this.Name == other.Name &&
               this.Type == other.Type &&
               this.Slot == other.Slot &&
               this.Space == other.Space;
    }

    public override bool Equals(object obj)
    {
        // The same reference is equal at once; otherwise only another GraphicsResourceInfo can
        // match, through the virtual Equals.
        if (ReferenceEquals(this, obj))
        {
            return true;
        }
        else if (obj is null)
        {
            return false;
        }
        else
        {
            if (ReferenceEquals(this, null))
            {
                return false;
            }

            return obj is GraphicsResourceInfo resourceInfo && this.Equals(resourceInfo);
        }
    }

    public override int GetHashCode()
    {
        // Multiplies by 397 and XORs each field in turn; objects equal under the base Equals share
        // all four fields and so share the hash.
        var hashCode = this.Name.GetHashCode();
        hashCode = (hashCode * 397) ^ (int)this.Type;
        hashCode = (hashCode * 397) ^ this.Slot;
        hashCode = (hashCode * 397) ^ this.Space;
        return hashCode;
    }

    public static bool operator ==(GraphicsResourceInfo value1, GraphicsResourceInfo value2)
    {
        // Two nulls are equal and a single null is not; otherwise the left operand's virtual
        // Equals decides.
        if (value1 is null)
        {
            if (value2 is null)
            {
                return true;
            }

            return false;
        }

        return value1.Equals(value2);
    }

    public static bool operator !=(GraphicsResourceInfo value1, GraphicsResourceInfo value2)
    {
        if (value1 is null)
        {
            if (value2 is null)
            {
                return false;
            }

            return true;
        }

        return !value1.Equals(value2);
    }
}

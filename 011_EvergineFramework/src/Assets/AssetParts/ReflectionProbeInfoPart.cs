/*
 * Stores the optional IBLIrradianceSH array as a presence flag followed, when the flag is true, by
 * an int count and that many Vector4 values. Because of the flag, a null array and an empty array
 * stay distinct after a round trip.
 */
using Evergine.Common;
using Evergine.Mathematics;
using System.IO;

namespace Evergine.Framework.Assets.AssetParts;

public class ReflectionProbeInfoPart : AssetPart
{
    public Vector4[] IBLIrradianceSH
    {
        get;
        set;
    }

    public ReflectionProbeInfoPart()
    {
    }

    public static ReflectionProbeInfoPart Read(BinaryReader reader)
    {
        var partInfo = new ReflectionProbeInfoPart();
        // A false flag leaves the property null. A true flag with a count of zero gives an empty
        // array.
        var hasIBLIrradianceSH = reader.ReadBoolean();
        if (hasIBLIrradianceSH)
        {
            var lenght = reader.ReadInt32();
            partInfo.IBLIrradianceSH = new Vector4[lenght];
            for (int i = 0; i < lenght; i++)
            {
                // Each Vector4 is read by reference directly into its array slot.
                reader.ReadVector4(ref partInfo.IBLIrradianceSH[i]);
            }
        }

        return partInfo;
    }

    public override void Write(BinaryWriter writer)
    {
        var hasIBLIrradianceSH = this.IBLIrradianceSH != null;
        writer.Write(hasIBLIrradianceSH);

        if (this.IBLIrradianceSH != null)
        {
            writer.Write(this.IBLIrradianceSH.Length);
            for (int i = 0; i < this.IBLIrradianceSH.Length; i++)
            {
                writer.Write(this.IBLIrradianceSH[i]);
            }
        }
    }
}

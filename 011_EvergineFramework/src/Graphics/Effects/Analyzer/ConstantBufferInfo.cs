/*
 * Describes one shader constant buffer: its binding identity, its parameter list, its total size
 * and how often its contents must be refreshed. It is built in one of two ways. One parses the
 * declaration text of a buffer body: a regular expression splits out each parameter, the size is
 * rounded up from the last parameter, and an update policy is inferred from the parameters'
 * semantics. The other rebuilds the buffer from stored values read from a binary record. Write
 * emits the resource type tag before the fields that Read consumes, so the caller must read that
 * tag before calling Read.
 */
namespace Evergine.Framework.Graphics.Effects.Analyzer;

using Evergine.Common.Graphics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

public class ConstantBufferInfo : GraphicsResourceInfo
{
    /// <summary>
    /// Set from the last parameter's end, rounded up to a multiple of 16, when parsing; Read takes
    /// it as stored without recomputing it.
    /// </summary>
    public uint Size;
    public ParameterInfo[] Parameters;
    /// <summary>
    /// Not compared in Equals or hashed in GetHashCode, so two buffers that differ only in policy
    /// compare equal.
    /// </summary>
    public UpdatePolicy UpdatePolicy;

    /// <summary>
    /// content is matched declaration by declaration, and structs is handed unchanged to every
    /// ParameterInfo built from it.
    /// </summary>
    public ConstantBufferInfo(
        string name,
        string slot,
        string space,
        string content,
        List<StructInfo> structs)
        : base(name, slot, space, ResourceTypes.ConstantBuffer)
    {
        // Must run before the policy inference, which walks the Parameters array filled here.
        this.ReadParameters(content, structs);
        this.InferredUpdatePolicy();
    }

    /// <summary>
    /// Used by Read to rebuild a buffer from stored values, with no parsing and no policy
    /// inference.
    /// </summary>
    public ConstantBufferInfo(
        string name,
        int slot,
        int space,
        uint size,
        UpdatePolicy updatePolicy,
        ParameterInfo[] parameters)
        : base(name, slot, space, ResourceTypes.ConstantBuffer)
    {
        this.Size = size;
        this.Parameters = parameters;
        this.UpdatePolicy = updatePolicy;
    }

    /// <summary>
    /// Adds Size and an in-order, element-by-element parameter comparison (SequenceEqual with
    /// ParameterInfo's default equality) to the base fields; the casts expect other to be a
    /// ConstantBufferInfo.
    /// </summary>
    public override bool Equals(GraphicsResourceInfo other) =>
        this.Name == other.Name &&
        this.Type == other.Type &&
        this.Slot == other.Slot &&
        this.Space == other.Space &&
        this.Size == ((ConstantBufferInfo)other).Size &&
        this.Parameters.SequenceEqual(((ConstantBufferInfo)other).Parameters);

    /// <summary>
    /// Repeats the base recipe, multiplying by 397 and XOR-ing each field, then folds in Size and
    /// the parameter count; overflow wraps under C#'s default unchecked arithmetic.
    /// </summary>
    public override int GetHashCode()
    {
        var hashCode = this.Name.GetHashCode();
        hashCode = (hashCode * 397) ^ (int)this.Type;
        hashCode = (hashCode * 397) ^ this.Slot;
        hashCode = (hashCode * 397) ^ this.Space;
        hashCode = (hashCode * 397) ^ (int)this.Size;
        // Only the count is hashed, which stays consistent with Equals because sequences that
        // compare equal have the same length.
        hashCode = (hashCode * 397) ^ this.Parameters.Length;
        return hashCode;
    }

    private void ReadParameters(string content, List<StructInfo> structs)
    {
        // Groups: 1 type, 2 name, 4 optional array length, 6 optional register after "c", 8
        // optional bracketed annotation after the semicolon. For example, "float3 Color[2] :
        // packoffset(c4.y); [Diffuse]" gives type float3, name Color, array size 2, offset 4.y and
        // annotation Diffuse; optional groups that are absent yield empty strings.
        var pattern = @"(\w+)\s+(\w+)(\[(\d+)\])?\s*(:\s*packoffset\s*\(c(\d+.?[xyzw]?)\)\s*)?;(\s*\[(.*)\])?";
        // IgnoreCase lets the packoffset keyword match in any casing; Multiline only affects ^ and
        // $, which the pattern does not use.
        MatchCollection matchs = Regex.Matches(content, pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);

        // One ParameterInfo per match, kept in source order.
        this.Parameters = new ParameterInfo[matchs.Count];

        for (int i = 0; i < matchs.Count; i++)
        {
            Match m = matchs[i];
            var name = m.Groups[2].Value;
            var type = m.Groups[1].Value;
            var offset = m.Groups[6].Value;
            var annotation = m.Groups[8].Value;
            var arraySize = m.Groups[4].Value;

            this.Parameters[i] = new ParameterInfo(name, type, offset, annotation, arraySize, structs);
        }

        // With no matches the array is empty and index -1 throws IndexOutOfRangeException, so
        // content must declare at least one parameter. Size is taken from this last declaration
        // alone, so it is correct only when that declaration ends furthest into the buffer.
        var lastItem = this.Parameters[this.Parameters.Length - 1];
        int size = lastItem.Offset;
        int typeSize = lastItem.TypeSize;

        // The float division keeps the fraction that integer division would drop. Example: offset
        // 64 and type size 12 give 76; 76 / 16 = 4.75, the ceiling is 5, so Size is 80.
        this.Size = (uint)(System.Math.Ceiling((float)(size + typeSize) / 16) * 16);
    }

    /// <summary>
    /// The policy ends as the largest UpdatePolicy value that any parameter requires, compared
    /// numerically, so the outcome follows the enum's member order. Semantics that fall to default
    /// leave it unchanged, and a buffer with no listed semantic stays None.
    /// </summary>
    private void InferredUpdatePolicy()
    {
        this.UpdatePolicy = UpdatePolicy.None;
        for (int i = 0; i < this.Parameters.Length; i++)
        {
            // Each group of semantics maps to one minimum policy. For a buffer holding World and
            // Time, the result is whichever of PerDrawCall and PerFrame has the larger enum value.
            switch (this.Parameters[i].Semantic)
            {
                case ParameterInfo.ParameterSemantic.World:
                case ParameterInfo.ParameterSemantic.PreWorld:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerDrawCall);
                    break;
                case ParameterInfo.ParameterSemantic.View:
                case ParameterInfo.ParameterSemantic.ViewInverse:
                case ParameterInfo.ParameterSemantic.Projection:
                case ParameterInfo.ParameterSemantic.UnjitteredProjection:
                case ParameterInfo.ParameterSemantic.ProjectionInverse:
                case ParameterInfo.ParameterSemantic.ViewProjection:
                case ParameterInfo.ParameterSemantic.UnjitteredViewProjection:
                case ParameterInfo.ParameterSemantic.ViewProjectionInverse:
                case ParameterInfo.ParameterSemantic.PreviousViewProjection:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerView);
                    break;
                case ParameterInfo.ParameterSemantic.WorldViewProjection:
                case ParameterInfo.ParameterSemantic.WorldViewProjectionInverse:
                case ParameterInfo.ParameterSemantic.UnjitteredWorldViewProjection:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerDrawCall);
                    break;
                case ParameterInfo.ParameterSemantic.Time:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerFrame);
                    break;
                case ParameterInfo.ParameterSemantic.CameraPosition:
                case ParameterInfo.ParameterSemantic.CameraJitter:
                case ParameterInfo.ParameterSemantic.CameraPreviousJitter:
                case ParameterInfo.ParameterSemantic.CameraNearPlane:
                case ParameterInfo.ParameterSemantic.CameraFieldOfView:
                case ParameterInfo.ParameterSemantic.CameraFarPlane:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerView);
                    break;
                case ParameterInfo.ParameterSemantic.ClipDepthMin:
                case ParameterInfo.ParameterSemantic.ClipDepthMax:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerFrame);
                    break;
                case ParameterInfo.ParameterSemantic.ReverseDepth:
                case ParameterInfo.ParameterSemantic.ReverseDepthFactor:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerFrame);
                    break;
                case ParameterInfo.ParameterSemantic.CameraRight:
                case ParameterInfo.ParameterSemantic.CameraUp:
                case ParameterInfo.ParameterSemantic.CameraFocalDistance:
                case ParameterInfo.ParameterSemantic.CameraFocalLength:
                case ParameterInfo.ParameterSemantic.CameraAperture:
                case ParameterInfo.ParameterSemantic.CameraExposure:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerView);
                    break;
                case ParameterInfo.ParameterSemantic.WorldInverse:
                case ParameterInfo.ParameterSemantic.WorldInverseTranspose:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerDrawCall);
                    break;
                case ParameterInfo.ParameterSemantic.MultiviewProjection:
                case ParameterInfo.ParameterSemantic.MultiviewView:
                case ParameterInfo.ParameterSemantic.MultiviewViewProjection:
                case ParameterInfo.ParameterSemantic.MultiviewViewProjectionInverse:
                case ParameterInfo.ParameterSemantic.MultiviewPosition:
                case ParameterInfo.ParameterSemantic.MultiviewCount:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerView);
                    break;
                case ParameterInfo.ParameterSemantic.ForwardLightMask:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerDrawCall);
                    break;
                case ParameterInfo.ParameterSemantic.LightCount:
                case ParameterInfo.ParameterSemantic.LightBuffer:
                case ParameterInfo.ParameterSemantic.ShadowViewProjectionBuffer:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerView);
                    break;
                case ParameterInfo.ParameterSemantic.IBLMipMapLevel:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerFrame);
                    break;
                case ParameterInfo.ParameterSemantic.IBLLuminance:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerFrame);
                    break;
                case ParameterInfo.ParameterSemantic.IrradianceSH:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerFrame);
                    break;
                case ParameterInfo.ParameterSemantic.EV100:
                case ParameterInfo.ParameterSemantic.Exposure:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerView);
                    break;
                case ParameterInfo.ParameterSemantic.SunDirection:
                case ParameterInfo.ParameterSemantic.SunColor:
                case ParameterInfo.ParameterSemantic.SunIntensity:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerFrame);
                    break;
                case ParameterInfo.ParameterSemantic.SkyboxTransform:
                    this.RequiredMinimunPolicy(UpdatePolicy.PerFrame);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Only raises the policy, never lowers it, so the result does not depend on the order of the
    /// parameters.
    /// </summary>
    private void RequiredMinimunPolicy(UpdatePolicy requiredPolicy)
    {
        if (this.UpdatePolicy < requiredPolicy)
        {
            this.UpdatePolicy = requiredPolicy;
        }
    }

    /// <summary>
    /// Expects the reader just past the type tag that Write emits first; the remaining fields
    /// follow in Write's order, with the policy stored as an Int32.
    /// </summary>
    public static ConstantBufferInfo Read(BinaryReader reader)
    {
        string name = reader.ReadString();
        int slot = reader.ReadInt32();
        int space = reader.ReadInt32();
        uint size = reader.ReadUInt32();
        UpdatePolicy updatePolicy = (UpdatePolicy)reader.ReadInt32();

        // A count of zero, which Write emits when Parameters is null, yields an empty array rather
        // than null.
        int parametersCount = reader.ReadInt32();
        ParameterInfo[] parameters = new ParameterInfo[parametersCount];

        for (int i = 0; i < parametersCount; i++)
        {
            ParameterInfo parameter = ParameterInfo.Read(reader);
            parameters[i] = parameter;
        }

        return new ConstantBufferInfo(
                name,
                slot,
                space,
                size,
                updatePolicy,
                parameters);
    }

    /// <summary>
    /// Record layout: type tag, name, slot, space, size, policy as Int32, parameter count, then
    /// each parameter's own record.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
        writer.Write((int)this.Type);
        writer.Write(this.Name);
        writer.Write(this.Slot);
        writer.Write(this.Space);
        writer.Write(this.Size);
        writer.Write((int)this.UpdatePolicy);

        if (this.Parameters == null)
        {
            writer.Write(0);
            return;
        }

        writer.Write(this.Parameters.Length);
        for (int i = 0; i < this.Parameters.Length; i++)
        {
            this.Parameters[i].Write(writer);
        }
    }
}

namespace EPC;

/// <summary>
/// The newer framework calls the chunk writer makes, for netstandard2.0.
/// </summary>
internal static class Polyfills
{
    public static void Write(this BinaryWriter writer, ReadOnlySpan<byte> buffer)
    {
        writer.Write(buffer.ToArray());
    }
}

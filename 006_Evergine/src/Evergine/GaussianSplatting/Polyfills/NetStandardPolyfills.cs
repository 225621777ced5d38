/*
 * Supplies, as C# extension members, methods that newer .NET has and netstandard2.0 lacks, so the
 * splat code can call them by their usual names. Most forward to an older API; the span-based
 * Stream members copy through a pooled byte array because the older stream methods take arrays.
 * All reads share ReadAtLeastCore, which loops until enough bytes arrive or the stream returns
 * zero.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Evergine.GaussianSplatting
{
    /// <summary>
    /// Members of newer runtimes that the splat code calls and netstandard2.0 lacks, written over
    /// what netstandard2.0 has.
    /// </summary>
    public static class NetStandardPolyfills
    {
        extension(Math)
        {
            // min above max is not checked: a value below min returns min before max is tested.
            public static int Clamp(int value, int min, int max) => value < min ? min : (value > max ? max : value);

            public static uint Clamp(uint value, uint min, uint max) => value < min ? min : (value > max ? max : value);

            // NaN fails both comparisons and is returned unchanged.
            public static float Clamp(float value, float min, float max) => value < min ? min : (value > max ? max : value);

            public static double Clamp(double value, double min, double max) => value < min ? min : (value > max ? max : value);
        }

        extension(nint)
        {
            public static nint Zero => IntPtr.Zero;

            public static nint Add(nint pointer, int offset) => IntPtr.Add(pointer, offset);
        }

        extension(float)
        {
            public static bool IsFinite(float value) => !float.IsNaN(value) && !float.IsInfinity(value);
        }

        extension(double)
        {
            public static double Parse(ReadOnlySpan<char> s, NumberStyles style, IFormatProvider provider) => double.Parse(s.ToString(), style, provider);
        }

        extension(BitConverter)
        {
            // Reinterprets the bits through a one-element stack buffer instead of converting the
            // value.
            public static float Int32BitsToSingle(int value) => MemoryMarshal.Cast<int, float>(stackalloc int[] { value })[0];

            public static uint SingleToUInt32Bits(float value) => MemoryMarshal.Cast<float, uint>(stackalloc float[] { value })[0];

            // Reads the first four bytes in machine byte order; a shorter span throws.
            public static float ToSingle(ReadOnlySpan<byte> value) => MemoryMarshal.Read<float>(value);

            /// <summary>
            /// Converts IEEE-754 half-float bits to a float (there is no Half type here).
            /// </summary>
            public static float UInt16BitsToHalf(ushort value)
            {
                // Example: 0x3C00 has exponent 15 and mantissa 0, giving 1.0; 0xC000 gives -2.0.
                int sign = (value >> 15) & 1;
                int exponent = (value >> 10) & 0x1F;
                int mantissa = value & 0x3FF;
                // Exponent 0 is subnormal, mantissa × 2⁻²⁴, so 0x0001 gives about 5.96e-8;
                // exponent 31 is infinity or NaN.
                float result = exponent == 0 ? mantissa * (1f / 16777216f)
                    : exponent == 31 ? (mantissa == 0 ? float.PositiveInfinity : float.NaN)
                    : (1f + (mantissa / 1024f)) * MathF.Pow(2, exponent - 15);
                // Negating a zero result makes 0x8000 return -0.
                return sign == 1 ? -result : result;
            }
        }

        extension(OperatingSystem)
        {
            // Each tests an OSPlatform made from the given name, so it is true only where the
            // runtime reports that name.
            public static bool IsBrowser() => RuntimeInformation.IsOSPlatform(OSPlatform.Create("BROWSER"));

            public static bool IsAndroid() => RuntimeInformation.IsOSPlatform(OSPlatform.Create("ANDROID"));

            public static bool IsIOS() => RuntimeInformation.IsOSPlatform(OSPlatform.Create("IOS"));
        }

        extension(Path)
        {
            // Both paths are made absolute and split into non-empty segments; differing roots
            // return the absolute target. Otherwise the shared leading segments are skipped, each
            // leftover base segment becomes ".." and the target's remaining segments follow.
            public static string GetRelativePath(string relativeTo, string path)
            {
                // Segments compare ignoring case on Windows and exactly elsewhere.
                var comparison = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
                string[] from = Path.GetFullPath(relativeTo).Split(separators, StringSplitOptions.RemoveEmptyEntries);
                string fullPath = Path.GetFullPath(path);
                string[] to = fullPath.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                if (!string.Equals(Path.GetPathRoot(Path.GetFullPath(relativeTo)), Path.GetPathRoot(fullPath), comparison))
                {
                    return fullPath;
                }

                int common = 0;
                while (common < from.Length && common < to.Length && string.Equals(from[common], to[common], comparison))
                {
                    common++;
                }

                var parts = new List<string>();
                for (int i = common; i < from.Length; i++)
                {
                    parts.Add("..");
                }

                for (int i = common; i < to.Length; i++)
                {
                    parts.Add(to[i]);
                }

                // Example: from /a/b/c to /a/d/e gives ../../d/e; equal paths give ".".
                return parts.Count == 0 ? "." : string.Join(Path.DirectorySeparatorChar.ToString(), parts);
            }
        }

        extension(string value)
        {
            public string[] Split(char separator, StringSplitOptions options) => value.Split(new[] { separator }, options);
        }

        extension<T>(IEnumerable<T> source)
        {
            public HashSet<T> ToHashSet() => new HashSet<T>(source);
        }

        extension(Stream stream)
        {
            // Loops until the span is full or the stream ends, so fewer bytes come back only at
            // end of stream.
            public int Read(Span<byte> buffer) => ReadAtLeastCore(stream, buffer, buffer.Length);

            public void Write(ReadOnlySpan<byte> buffer)
            {
                // The rented array may be longer than asked, so only buffer.Length bytes are
                // written.
                byte[] array = ArrayPool<byte>.Shared.Rent(buffer.Length);
                try
                {
                    buffer.CopyTo(array);
                    stream.Write(array, 0, buffer.Length);
                }
                finally
                {
                    ArrayPool<byte>.Shared.Return(array);
                }
            }

            public void ReadExactly(Span<byte> buffer)
            {
                if (ReadAtLeastCore(stream, buffer, buffer.Length) < buffer.Length)
                {
                    throw new EndOfStreamException();
                }
            }

            // A minimum above the span length cannot be met: once the span is full the next read
            // asks for zero bytes, and its zero result ends the loop.
            public int ReadAtLeast(Span<byte> buffer, int minimumBytes, bool throwOnEndOfStream = true)
            {
                int read = ReadAtLeastCore(stream, buffer, minimumBytes);
                if (read < minimumBytes && throwOnEndOfStream)
                {
                    throw new EndOfStreamException();
                }

                return read;
            }
        }

        private static int ReadAtLeastCore(Stream stream, Span<byte> buffer, int minimumBytes)
        {
            // The request is at least one byte and at most 81920, so large spans fill in chunks;
            // reads use array.Length, which the pool may make larger than asked.
            byte[] array = ArrayPool<byte>.Shared.Rent(Math.Min(Math.Max(buffer.Length, 1), 81920));
            try
            {
                int total = 0;
                while (total < minimumBytes)
                {
                    int read = stream.Read(array, 0, Math.Min(array.Length, buffer.Length - total));
                    // Zero marks end of stream; the partial total is returned and the callers
                    // decide whether to throw.
                    if (read == 0)
                    {
                        break;
                    }

                    array.AsSpan(0, read).CopyTo(buffer.Slice(total));
                    total += read;
                }

                return total;
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(array);
            }
        }
    }
}

using System;
using System.IO;

namespace PCD;

/// <summary>
/// The newer framework calls the reader makes, for netstandard2.0.
/// </summary>
internal static class Polyfills
{
  public static void ReadExactly(this Stream stream, byte[] buffer, int offset, int count)
  {
    for (int n; count > 0; offset += n, count -= n)
    {
      n = stream.Read(buffer, offset, count);
      if (n == 0)
      {
        throw new EndOfStreamException();
      }
    }
  }

  public static string[] Split(this string text, char separator, StringSplitOptions options)
    => text.Split([separator], options);
}

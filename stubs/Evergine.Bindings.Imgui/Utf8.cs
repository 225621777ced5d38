// Working replacement: zero-terminated UTF-8 copies of managed strings for the native cimgui calls.
using System.Runtime.InteropServices;
using System.Text;

namespace Evergine.Bindings.Imgui
{
    /// <summary>
    /// A native, zero-terminated UTF-8 copy of a string that lives until disposed. A null string
    /// gives a null pointer, which the native calls read as "no text".
    /// </summary>
    internal unsafe ref struct Utf8
    {
        public readonly byte* Ptr;

        public Utf8(string text, bool escapeFormat = false)
        {
            if (text == null)
            {
                this.Ptr = null;
                return;
            }

            // Text handed in as a printf format is shown verbatim: '%' is doubled.
            if (escapeFormat && text.IndexOf('%') >= 0)
            {
                text = text.Replace("%", "%%");
            }

            int count = Encoding.UTF8.GetByteCount(text);
            this.Ptr = (byte*)Marshal.AllocHGlobal(count + 1);
            fixed (char* chars = text)
            {
                Encoding.UTF8.GetBytes(chars, text.Length, this.Ptr, count);
            }

            this.Ptr[count] = 0;
        }

        public static implicit operator byte*(Utf8 text) => text.Ptr;

        public void Dispose()
        {
            if (this.Ptr != null)
            {
                Marshal.FreeHGlobal((IntPtr)this.Ptr);
            }
        }
    }
}

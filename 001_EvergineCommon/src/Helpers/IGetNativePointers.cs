/*
 * Exposes native handles by string key, listing the keys and returning a pointer through an out
 * parameter with a bool result.
 */
using System;
using System.Collections.Generic;

namespace Evergine.Common.Helpers
{
    public interface IGetNativePointers
    {
        IEnumerable<String> AvailablePointerKeys
        {
            get;
        }

        bool GetNativePointer(string pointerKey, out IntPtr nativePointer);
    }
}

/*
 * Declares entry points of one native library for managed callers; the handle from InitSorter is
 * the first argument of Sort and DestroySorter.
 */
using System;
using System.Runtime.InteropServices;

namespace Evergine.GSplatNativeSharp
{
    public class GSplatNative
    {
        /// <summary>
        /// The runtime resolves this bare name to the platform's library file on first call.
        /// </summary>
        private const string DllName = "gsplat_native";

        [DllImport(DllName, EntryPoint = "GSplat_Fibonacci")]
        public static extern int GSplat_Fibonacci(int n);

        [DllImport(DllName, EntryPoint = "InitSorter", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr InitSorter(IntPtr centersBuffer, uint centersStride, uint arraySize);

        [DllImport(DllName, EntryPoint = "DestroySorter", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DestroySorter(IntPtr sorter);

        /// <summary>
        /// The caller allocates sortResult; [Out] copies native writes back, and sortResultSize
        /// passes its length.
        /// </summary>
        [DllImport(DllName, EntryPoint = "Sort", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sort(
            IntPtr sorter,
            float camPosX, float camPosY, float camPosZ,
            float camDirX, float camDirY, float camDirZ,
            [Out] uint[] sortResult, int sortResultSize);
    }
}

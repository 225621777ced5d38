/*
 * Carries a width and height; Surface.RaiseScreenSizeChanged creates one for OnScreenSizeChanged.
 */
using System;

namespace Evergine.Common.Helpers
{
    /// <summary>
    /// A new size in pixels.
    /// </summary>
    public class SizeEventArgs : EventArgs
    {
        public readonly uint Width;
        public readonly uint Height;

        public SizeEventArgs(uint width, uint height)
        {
            this.Width = width;
            this.Height = height;
        }
    }
}

/*
 * Event arguments carrying the RenderManager involved in a render event, exposed as a public
 * mutable field.
 */
using Evergine.Framework.Managers;
using System;

namespace Evergine.Framework.Graphics
{
    public class RenderEventArgs : EventArgs
    {
        public RenderManager RenderManager;

        public RenderEventArgs(RenderManager renderManager)
        {
            this.RenderManager = renderManager;
        }
    }
}

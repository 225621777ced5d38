/*
 * List type, based on FastList, that holds a render feature's RenderObjectInfo entries.
 */
using Evergine.Common.Collections;

namespace Evergine.Framework.Graphics
{
    public class RenderObjectSource : FastList<RenderObjectInfo>
    {
        public RenderObjectSource()
        {
        }
    }
}

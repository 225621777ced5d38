/*
 * Abstract disposable base type with only a protected constructor, so only derived classes can
 * create instances.
 */
using Evergine.Common.Attributes;

namespace Evergine.Framework.Graphics
{
    public abstract class BaseROI : DisposableObject
    {
        protected BaseROI()
        {
        }
    }
}

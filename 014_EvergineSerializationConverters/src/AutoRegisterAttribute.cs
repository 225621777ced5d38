/*
 * Marks a converter class for automatic registration; passing false, or leaving the attribute off,
 * keeps AddEvergineConverters from adding it.
 */
using System;

namespace Evergine.Serialization.Converters
{
    [AttributeUsage(AttributeTargets.Class)]
    internal class AutoRegisterAttribute : Attribute
    {
        public AutoRegisterAttribute(bool autoRegister = true)
        {
            this.AutoRegister = autoRegister;
        }

        public bool AutoRegister { get; private set; }
    }
}

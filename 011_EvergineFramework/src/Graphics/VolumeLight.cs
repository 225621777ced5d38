/*
 * Lets derived lights raise OnLightVolumeChanged, passing null event arguments, and reports
 * exactly one shadow cascade.
 */
using System;

namespace Evergine.Framework.Graphics
{
    public abstract class VolumeLight : Light
    {
        public event EventHandler OnLightVolumeChanged;

        /// <inheritdoc />
        public override int CascadeCount => 1;

        protected void FireOnLightVolumeChanged()
        {
            this.OnLightVolumeChanged?.Invoke(this, null);
        }
    }
}

/*
 * Holds shadow-map settings (a resolution per light type, the filter and automatic depth bounds)
 * and forwards them to the scene's shadow map manager. Each getter returns the manager's value
 * when a manager is bound and falls back to the local field otherwise. Each setter stores the
 * value locally and also writes it to the manager if one is present. On a successful attach, all
 * five local values are pushed to the manager, so settings made before attaching take effect.
 */
using Evergine.Common.Attributes;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using static Evergine.Framework.Graphics.ShadowMapProvider;

namespace Evergine.Components.Graphics3D
{
    /// <summary>
    /// Indicates the level of quality of share maps.
    /// </summary>
    [System.Obsolete("Managers should be configured from Scene Managers panel")]
    public class ShadowMapComponent : Component
    {
        // Default values for shadows
        private ShadowMapSize directionalResolution = ShadowMapSize.Size_2048;
        private ShadowMapSize spotResolution = ShadowMapSize.Size_512;
        private ShadowMapSize punctualResolution = ShadowMapSize.Size_512;
        private Filter shadowFilter = Filter.PCF3x3;
        private bool autoDepthBounds = false;
        /// <summary>
        /// The null checks in the properties cover the time when this field is not yet set.
        /// </summary>
        [BindSceneManager]
        private ShadowMapManager shadowMapManager;

        /// <summary>
        /// Gets or sets the Shadow Directional resolution.
        /// </summary>
        public ShadowMapSize DirectionalResolution
        {
            // When a manager is bound, its value is returned, so a change made directly on the
            // manager shows here even though the local field keeps the old value.
            get { return this.shadowMapManager?.DirectionalResolution ?? this.directionalResolution; }
            set
            {
                // The local field is updated even when a manager exists, so a later attach
                // reapplies this value.
                this.directionalResolution = value;
                if (this.shadowMapManager != null)
                {
                    this.shadowMapManager.DirectionalResolution = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Shadow Spot resolution.
        /// </summary>
        public ShadowMapSize SpotResolution
        {
            get { return this.shadowMapManager?.SpotResolution ?? this.spotResolution; }
            set
            {
                this.spotResolution = value;
                if (this.shadowMapManager != null)
                {
                    this.shadowMapManager.SpotResolution = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Shadow Punctual resolution.
        /// </summary>
        public ShadowMapSize PunctualResolution
        {
            get { return this.shadowMapManager?.PunctualResolution ?? this.punctualResolution; }
            set
            {
                this.punctualResolution = value;
                if (this.shadowMapManager != null)
                {
                    this.shadowMapManager.PunctualResolution = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the filter used to calculate shadows
        /// </summary>
        public Filter ShadowFilter
        {
            get { return this.shadowMapManager?.ShadowFilter ?? this.shadowFilter; }
            set
            {
                this.shadowFilter = value;
                if (this.shadowMapManager != null)
                {
                    this.shadowMapManager.ShadowFilter = value;
                }
            }
        }

        /// <summary>
        /// Indicates whether the depth bound are calculated using the camera frustum or they should be provided by user.
        /// </summary>
        public bool AutoDepthBounds
        {
            get { return this.shadowMapManager?.AutoDepthBounds ?? this.autoDepthBounds; }
            set
            {
                this.autoDepthBounds = value;
                if (this.shadowMapManager != null)
                {
                    this.shadowMapManager.AutoDepthBounds = value;
                }
            }
        }

        protected override bool OnAttached()
        {
            // Values are pushed only if the base attach succeeds; the manager is used below
            // without a null check, so it must be bound by then.
            var attachResult = base.OnAttached();
            if (attachResult)
            {
                // Pushing the local fields overwrites any value that was set on the manager
                // directly rather than through this component.
                this.shadowMapManager.AutoDepthBounds = this.autoDepthBounds;
                this.shadowMapManager.DirectionalResolution = this.directionalResolution;
                this.shadowMapManager.PunctualResolution = this.punctualResolution;
                this.shadowMapManager.ShadowFilter = this.shadowFilter;
                this.shadowMapManager.SpotResolution = this.spotResolution;
            }

            return attachResult;
        }
    }
}

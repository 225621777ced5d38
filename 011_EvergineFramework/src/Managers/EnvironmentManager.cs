using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Common.Dependencies;
using Evergine.Framework.Graphics;
using Evergine.Framework.Helpers;
using System;

namespace Evergine.Framework.Managers
{
    /// <summary>
    /// Scene-wide lighting settings: the IBL reflection probe, the sun light, the probe strategy
    /// and the intensity multiplier.
    /// </summary>
    public class EnvironmentManager : SceneManager
    {
        /// <summary>
        /// The IBL reflection probe dependency link
        /// </summary>
        protected LoadableDependencyLink<ReflectionProbe> iblReflectionProbe;

        /// <summary>
        /// Gets or sets the global IBL reflection probe
        /// </summary>
        [DontRenderProperty]
        public ReflectionProbe IBLReflectionProbe
        {
            get => this.iblReflectionProbe.Value;
            set => this.iblReflectionProbe.Value = value;
        }

        /// <summary>
        /// The sun light
        /// </summary>
        protected DirectionalLight sunLight;

        /// <summary>
        /// Gets or sets the global sun light
        /// </summary>
        /// <value>
        /// The sun light.
        /// </value>
        [IgnoreEvergine]
        public DirectionalLight SunLight
        {
            get
            {
                return this.sunLight;
            }

            set
            {
                // Change events fire only when the reference actually differs, and they carry both
                // the old and new value.
                if (this.sunLight != value)
                {
                    var oldValue = this.sunLight;

                    this.sunLight = value;

                    this.OnSunLightChanged?.Invoke(this, new ValueChanged<DirectionalLight>(oldValue, value));
                }
            }
        }

        /// <summary>
        /// The reflection probe initial Strategy
        /// </summary>
        public enum StrategyTypes
        {
            /// <summary>
            /// Manage state automatically
            /// </summary>
            Automatically = 0,

            /// <summary>
            /// On demand
            /// </summary>
            OnDemand = 1
        }

        private StrategyTypes strategy;

        /// <summary>
        /// Sets or updates the reflection probe initial Strategy
        /// </summary>
        public StrategyTypes Strategy
        {
            get
            {
                return this.strategy;
            }

            set
            {
                // No event fires when the same strategy is assigned again.
                if (this.strategy != value)
                {
                    this.strategy = value;
                    this.OnStrategyChanged?.Invoke(this, this.strategy);
                }
            }
        }

        /// <summary>
        /// Sets or gets the global intensity multiplier
        /// </summary>
        public float IntensityMultiplier { get; set; } = 1.0f;

        /// <summary>
        /// Sun light changed
        /// </summary>
        public event EventHandler<ValueChanged<DirectionalLight>> OnSunLightChanged;

        /// <summary>
        /// The reflection initial Strategy changed
        /// </summary>
        public event EventHandler<StrategyTypes> OnStrategyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentManager"/> class.
        /// </summary>
        public EnvironmentManager()
        {
            // Registered under the property name IBLReflectionProbe, and unregistered on destroy.
            this.iblReflectionProbe = LoadableDependenciesManager.RegisterPropertyDependencyLink<ReflectionProbe>(this, "IBLReflectionProbe");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Null-conditional because destroy may run when construction did not complete.
            this.iblReflectionProbe?.Unregister(this);
        }
    }
}

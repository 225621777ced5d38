using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Common.Dependencies;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using System;

namespace Evergine.Components.Graphics3D
{
    /// <summary>
    /// This component controls the reflection probe used by image based lighting system.
    /// Also, could force to generate the reflection probe if it is not automatically done.
    /// </summary>
    [System.Obsolete("Managers should be configured from Scene Managers panel")]
    public class EnvironmentComponent : Evergine.Framework.Component
    {
        /// <summary>
        /// Defines strategy types to generate the environment reflection probe.
        /// </summary>
        public enum StrategyTypes
        {
            /// <summary>
            /// The system automatically generate the reflection probe taking samples from the scene.
            /// </summary>
            Automatically,

            /// <summary>
            /// The refletion probe is not updated until it is triggered calling the Generate() method. 
            /// </summary>
            OnDemand,
        }

        /// <summary>
        /// This event is raised when the Generate() method is called.
        /// </summary>
        public event EventHandler OnGenerateReflectionProbe;

        /// <summary>
        /// The default 1 leaves probe intensity unchanged.
        /// </summary>
        private float intensityMultiplier = 1;
        private StrategyTypes strategy;

        /// <summary>
        /// The manager from the current scene.
        /// </summary>
        [BindSceneManager]
        private EnvironmentManager environmentManager;

        /// <summary>
        /// The link between the IBL and a serializable reflection probe.
        /// </summary>
        protected LoadableDependencyLink<ReflectionProbe> reflectionProbeLink;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentComponent"/> class.
        /// </summary>
        public EnvironmentComponent()
        {
            // Registered in the constructor so the ReflectionProbe property is tracked as a
            // loadable dependency from the start. OnDestroy unregisters it.
            this.reflectionProbeLink = LoadableDependenciesManager.RegisterPropertyDependencyLink<ReflectionProbe>(this, nameof(this.ReflectionProbe));
        }

        /// <summary>
        /// Uses of the environment reflection probe.
        /// </summary>
        [DontRenderProperty]
        public ReflectionProbe ReflectionProbe
        {
            get
            {
                return this.reflectionProbeLink.Value;
            }

            set
            {
                // The link always keeps the value, because the manager may not be bound yet.
                // OnActivated pushes it later.
                this.reflectionProbeLink.Value = value;

                if (this.environmentManager != null)
                {
                    this.environmentManager.IBLReflectionProbe = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the multiplier applied to the reflection probe used to generate the IBL.
        /// </summary>
        public float IntensityMultiplier
        {
            get
            {
                return this.intensityMultiplier;
            }

            set
            {
                // Negative values are clamped, so -2 is stored as 0.
                this.intensityMultiplier = Math.Max(0, value);

                if (this.environmentManager != null)
                {
                    this.environmentManager.IntensityMultiplier = this.intensityMultiplier;
                }
            }
        }

        /// <summary>
        /// Gets or sets system strategy to generate the IBL.
        /// </summary>
        public StrategyTypes Strategy
        {
            get
            {
                return this.strategy;
            }

            set
            {
                // Assigning the same value does nothing. Only a switch to Automatically after the
                // component has started calls Generate. A switch to OnDemand never does.
                if (this.strategy != value)
                {
                    this.strategy = value;
                    if (this.IsStarted && this.strategy == StrategyTypes.Automatically)
                    {
                        this.Generate();
                    }
                }
            }
        }

        /// <inheritdoc/>
        protected override void OnActivated()
        {
            base.OnActivated();

            // Reassigning through the setters pushes values set before the manager was bound.
            this.ReflectionProbe = this.reflectionProbeLink.Value;
            this.IntensityMultiplier = this.intensityMultiplier;
        }

        /// <inheritdoc/>
        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            if (this.environmentManager != null)
            {
                // Only the probe is cleared on deactivation. The manager keeps the last intensity
                // multiplier.
                this.environmentManager.IBLReflectionProbe = null;
            }
        }

        /// <inheritdoc/>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.reflectionProbeLink?.Unregister(this);
        }

        /// <summary>
        /// Force to generate a new IBL using the current reflection probe.
        /// </summary>
        public void Generate()
        {
            // This only raises the event with null arguments. Any regeneration is left to its
            // handlers.
            this.OnGenerateReflectionProbe?.Invoke(this, null);
        }
    }
}

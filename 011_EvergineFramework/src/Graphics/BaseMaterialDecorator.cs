using Evergine.Common.Attributes;
using Evergine.Framework.Graphics.Effects;
using System;
using System.Reflection;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Base Material Decorator controls material features and bindings.
    /// </summary>
    public abstract class BaseMaterialDecorator
    {
        /// <summary>
        /// The material
        /// </summary>
        protected BaseMaterial material;

        /// <summary>
        /// Gets or sets the active directives names.
        /// </summary>
        /// <value>
        /// The active directives names.
        /// </value>
        [DontRenderProperty]
        public string[] ActiveDirectivesNames
        {
            get => this.material.ActiveDirectivesNames;
            set => this.material.ActiveDirectivesNames = value;
        }

        /// <summary>
        /// Gets the effect.
        /// </summary>
        public Effect Effect => this.material.Effect;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseMaterialDecorator"/> class.
        /// </summary>
        /// <param name="material">The material.</param>
        /// <exception cref="System.ArgumentException">The material effect is not compatible with the material decorator.</exception>
        public BaseMaterialDecorator(BaseMaterial material)
        {
            Type current = this.GetType();
            var materialAttribute = (MaterialDecoratorAttribute)Attribute.GetCustomAttribute((MemberInfo)current, typeof(MaterialDecoratorAttribute));

            // A null material or a material with no effect throws a NullReferenceException here,
            // before the attribute check.
            Guid effectId = material.Effect.Id;
            // Decorators without a MaterialDecoratorAttribute accept any effect; with one, the
            // effect id must match exactly.
            if (materialAttribute != null && effectId != materialAttribute.EffectId)
            {
                throw new ArgumentException($"The effect ID:{effectId} is not compatible with the MaterialDecorator:{current}. This MaterialDecorator is associated with the effect ID: {materialAttribute.EffectId}");
            }

            this.material = material;
        }

        /// <summary>
        /// Gets the material passresoruces with the specified name.
        /// </summary>
        /// <param name="passName">Render of the pass.</param>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <returns>Instance of <see cref="MaterialPassResources"/>.</returns>
        public MaterialPassResources GetMaterialPassResources(string passName, bool required = false)
        {
            return this.material.GetMaterialPassResources(passName, required);
        }

        /// <summary>
        /// Prepare the cbuffers.
        /// </summary>
        /// <param name="commandBuffer">The command buffer.</param>
        public void Prepare(Common.Graphics.CommandBuffer commandBuffer)
        {
            this.material.Prepare(commandBuffer);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Disposing the decorator disposes the wrapped material, which also affects any other
            // decorator sharing it.
            this.material.Dispose();
        }
    }
}

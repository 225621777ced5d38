/*
 * Draws the limit box as a dark blue wireframe cube through an owned LineBatch3D. During a
 * ProgressiveDrawContext draw it pushes the box's world-space min and max plus a shader directive
 * to that context, flagging whether the state or transform changed since the last sync. While the
 * box is active, each draw assigns the scene's selected entity as LimitBoxComponent's target,
 * which moves and scales the box. Once the state returns to None, the owner entity is disabled.
 */
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using Typhoon.Features.ProgressiveRendering;

#pragma warning disable CA1848

namespace Typhoon.Features.LimitBox
{
    /// <summary>
    /// Component that draws the limit box and synchronizes it with the progressive rendering.
    /// </summary>
    public class LimitBoxDrawable : Drawable3D
    {
                /// <summary>
                /// Directive names written to the progressive context's LimitBoxActiveDirective to
                /// switch limit-box clipping on or off.
                /// </summary>
                private readonly string limitBoxEnableDirectives = "LIMITBOX_ON";
        private readonly string limitBoxDisableDirectives = "LIMITBOX_OFF";
        /// <summary>
        /// A unit cube centred at the origin in local space; the transform's position and scale
        /// turn it into the target's real bounds.
        /// </summary>
        private Vector3 boundsMin = Vector3.One * -0.5f;
        private Vector3 boundsMax = Vector3.One * 0.5f;

        [BindComponent(isExactType: true)]
        private Transform3D transform3D;

        [BindComponent(isExactType: true)]
        private LimitBoxComponent limitBoxComponent;

        [BindSceneManager]
        private SceneEntitiesManager sceneEntitiesManager;

        /// <summary>
        /// Created in OnAttached and removed and disposed in OnDetached.
        /// </summary>
        private LineBatch3D myLineBatch3D;

        /// <summary>
        /// Compared with the current state in SynchronizeEffect to detect a state switch between
        /// progressive draws.
        /// </summary>
        private LimitBoxState previousState;

        /// <summary>
        /// Set by the TransformChanged event and cleared after each sync, so a move is pushed only
        /// once.
        /// </summary>
        private bool hasTransformChanged;

        public override void Draw(DrawContext drawContext)
        {
            if (this.limitBoxComponent.CurrentState != LimitBoxState.None)
            {
                // Using the world transform as the batch transform lets the cube be drawn from its
                // local unit bounds.
                this.myLineBatch3D.Transform = this.transform3D.WorldTransform;
                this.myLineBatch3D.DrawCube(this.boundsMin, this.boundsMax, Color.DarkBlue);
                // Cheap on repeated frames, because the setter returns at once for the same or a
                // null entity.
                this.limitBoxComponent.TargetEntity = this.sceneEntitiesManager.SelectedEntity;
            }
            if (drawContext is ProgressiveDrawContext progressiveDrawContext)
            {
                this.SynchronizeEffect(progressiveDrawContext);
            }

            // Runs after synchronizing so that a progressive draw can still push the off directive
            // before the entity stops drawing.
            if (this.limitBoxComponent.CurrentState == LimitBoxState.None)
            {
                this.Owner.IsEnabled = false;
            }
        }

        protected override bool OnAttached()
        {
            bool baseAttach = base.OnAttached();

            GraphicsContext graphicsContext = Application.Current.Container.Resolve<GraphicsContext>();
            RenderLayerDescription layerDescription = Application.Current.Container.Resolve<AssetsService>().Load<RenderLayerDescription>(EvergineContent.RenderLayers.Opaque);

            this.myLineBatch3D = new LineBatch3D(graphicsContext, layerDescription);
            this.RenderManager.AddRenderObject(this.myLineBatch3D);

            // Unsubscribed in OnDetached so the detached component is not kept alive by the
            // transform.
            this.transform3D.TransformChanged += this.OnTransformChanged;

            return baseAttach;
        }

        protected override void OnDetached()
        {
            this.transform3D.TransformChanged -= this.OnTransformChanged;

            this.RenderManager.RemoveRenderObject(this.myLineBatch3D);
            this.myLineBatch3D.Dispose();

            base.OnDetached();
        }

        private void OnTransformChanged(object sender, System.EventArgs e)
        {
            this.hasTransformChanged = true;
        }

        private void SynchronizeEffect(ProgressiveDrawContext progressiveDrawContext)
        {
            Vector3 transformedMin = default, transformedMax = default;
            // True on any state switch, including to None, or after a transform change.
            var hasChanged = this.limitBoxComponent.CurrentState != this.previousState || this.hasTransformChanged;
            switch (this.limitBoxComponent.CurrentState)
            {
                // The off directive is written on every sync while the state is None, not only
                // when it changes.
                case LimitBoxState.None:
                    progressiveDrawContext.LimitBoxActiveDirective = this.limitBoxDisableDirectives;
                    break;
                case LimitBoxState.LimitBoxWithHandlers:
                case LimitBoxState.LimitBoxWithoutHandlers:
                    if (hasChanged)
                    {
                        var worldMatrix = this.transform3D.WorldTransform;
                        Vector3.Transform(ref this.boundsMin, ref worldMatrix, out transformedMin);
                        Vector3.Transform(ref this.boundsMax, ref worldMatrix, out transformedMax);

                        Vector3 tempVector = transformedMin;
                        // Sorting per component keeps min ≤ max under a negative scale; with scale
                        // (-2,1,1) and no offset, x becomes 1 and -1, which sort to -1 and 1.
                        Vector3.Min(ref transformedMin, ref transformedMax, out transformedMin);
                        Vector3.Max(ref tempVector, ref transformedMax, out transformedMax);

                        progressiveDrawContext.MinLimitBox = transformedMin;
                        progressiveDrawContext.MaxLimitBox = transformedMax;
                        progressiveDrawContext.LimitBoxActiveDirective = this.limitBoxEnableDirectives;
                    }
                    break;
            }

            // Passes whether anything changed, so an unchanged box does not ask for a fresh
            // render.
            progressiveDrawContext.RequestRender(hasChanged);

            this.previousState = this.limitBoxComponent.CurrentState;
            this.hasTransformChanged = false;
        }
    }
}
#pragma warning restore CA1848

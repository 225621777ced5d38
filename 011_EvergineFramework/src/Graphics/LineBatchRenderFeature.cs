/*
 * Render feature for LineBatch3D objects. When an added line batch has no material, it gets a
 * default one built from the line batch effect. On removal, whatever material the batch holds is
 * disposed and cleared.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Managers;
using Evergine.Framework.Services;
using System;

namespace Evergine.Framework.Graphics
{
    public class LineBatchRenderFeature : RenderFeature
    {
        public override Type[] FeatureTypes => new Type[] { typeof(LineBatch3D) };

        private Effect lineBatchEffect;

        public LineBatchRenderFeature(RenderManager renderManager)
            : base(renderManager)
        {
            this.RegisterMeshProcessor(new LineBatchMeshProcessor());
        }

        public override void Initialize()
        {
            base.Initialize();

            var assetsService = Application.Current.Container.Resolve<AssetsService>();
            // Add builds default materials from this effect, so Initialize must run before any
            // object is added.
            this.lineBatchEffect = assetsService.Load<Effect>(DefaultResourcesIDs.LineBatchEffectID, false);
        }

        public override void Add(RenderObjectInfo objectInfo)
        {
            base.Add(objectInfo);

            // Added objects are expected to be LineBatch instances; the as cast yields null for
            // any other type.
            var lineBatch = objectInfo as LineBatch;
            if (lineBatch.LineBatchMaterial == null)
            {
                lineBatch.LineBatchMaterial = new Material(this.lineBatchEffect);
            }
        }

        public override void Remove(RenderObjectInfo objectInfo)
        {
            base.Remove(objectInfo);

            // The material is disposed even when the caller assigned it rather than Add creating
            // it.
            var lineBatch = objectInfo as LineBatch;
            (objectInfo as LineBatch).LineBatchMaterial?.Dispose();
            lineBatch.LineBatchMaterial = null;
        }
    }
}

/*
 * Each frame, draws the selected entity's bounding box as orange lines through the render
 * manager's 3D line batch, transformed by the entity's world matrix. Nothing is drawn when nothing
 * is selected or the scene manager returns no box.
 */
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;

namespace Typhoon.Features.Manipulation;

public class GenericBBoxDrawable : Drawable3D
{
    [BindSceneManager(isRequired: true)]
    private SceneEntitiesManager sceneManager = null!;

    [BindSceneManager(isRequired: true)]
    private Evergine.Framework.Managers.RenderManager renderManager = null!;

    public override void Draw(DrawContext drawContext)
    {
        if (this.sceneManager.SelectedEntity is null)
        {
            return;
        }
        var boundingBox = this.sceneManager.GetSelectedEntityBBox();
        if (!boundingBox.HasValue)
        {
            return;
        }

        var transform3D = this.sceneManager.SelectedEntity.FindComponent<Transform3D>()!;
        // The batch transform is set before drawing, so the box coordinates are mapped through the
        // selected entity's world matrix.
        this.renderManager.LineBatch3D.Transform = transform3D.WorldTransform;

        this.renderManager.LineBatch3D.DrawBoundingBox(boundingBox.Value, Color.Orange);
    }
}

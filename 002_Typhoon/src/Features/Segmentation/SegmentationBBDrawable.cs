using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;

namespace Typhoon.Features.Segmentation;

/// <summary>
/// Outlines the unit box of its entity (the segmentation prefab's cube), moved, rotated and sized
/// by the entity's transform.
/// </summary>
public class SegmentationBBDrawable : Drawable3D
{
    private static readonly BoundingBox UnitBox = new BoundingBox(new Vector3(-0.5f), new Vector3(0.5f));

    [BindComponent]
    private Transform3D transform = null!;

    [BindSceneManager]
    private Evergine.Framework.Managers.RenderManager renderManager = null!;

    /// <summary>
    /// The label of the segmented object.
    /// </summary>
    public int Label { get; set; }

    public Color Color { get; set; } = Color.Yellow;

    public override void Draw(DrawContext drawContext)
    {
        this.renderManager.LineBatch3D.Transform = this.transform.WorldTransform;
        this.renderManager.LineBatch3D.DrawBoundingBox(UnitBox, this.Color);
    }
}

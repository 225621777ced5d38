/*
 * Shrinks the far clipping plane of a child camera to fit the enabled scene content when the
 * behavior activates, and puts the camera's first far plane back on deactivation or detach.
 * OnAttached records the starting value. OnActivated asks CalculateOptimalFarPlane for the
 * farthest world-space bounding-box corner among the enabled Gaussian splat, point cloud and IFC
 * model entities listed by the SceneEntitiesManager. It applies that value only when it cuts the
 * current far plane by more than a fifth.
 */
using System.Linq;

using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using Evergine.GaussianSplatting;
using Evergine.Components.Graphics3D;

using Typhoon.Features.ProgressiveRendering;

namespace Typhoon.Features.Camera3d;

/// <summary>
/// Sits an entity for calculate and adapt camera dynamically.
/// </summary>
public class AdaptiveFarPlane : Behavior
{
    private float originalFarPlane;
    /// <summary>
    /// Guards the restore in OnDeactivated and OnDetached, so the camera is never set to the unset
    /// default of zero when OnAttached returned early.
    /// </summary>
    private bool hasStoredOriginal = false;

    [BindComponent(source: BindComponentSource.Children)]
    private Camera3D? camera;

    [BindSceneManager(false, true)]
    private SceneEntitiesManager? entityManager;

    protected override void Update(TimeSpan gameTime)
    {
    }

    protected override bool OnAttached()
    {
        // Without a camera among the children, attachment fails and nothing is recorded.
        if (camera == null) return false;

        originalFarPlane = camera.FarPlane;
        hasStoredOriginal = true;
        return base.OnAttached();
    }

    protected override void OnActivated()
    {
        base.OnActivated();

        var optimalFarPlane = CalculateOptimalFarPlane();

        // Example: the farthest corner at 250 gives 260. With a far plane of 1000 the threshold is
        // 800, so the plane drops to 260. With a far plane of 300 the threshold is 240, so it
        // stays at 300.
        if (optimalFarPlane < camera.FarPlane * 0.8f)
        {
            camera.FarPlane = optimalFarPlane;
        }
    }

    protected override void OnDeactivated()
    {
        if (hasStoredOriginal && camera != null)
        {
            camera.FarPlane = originalFarPlane;
        }

        base.OnDeactivated();
    }

    protected override void OnDetached()
    {
        if (hasStoredOriginal && camera != null)
        {
            camera.FarPlane = originalFarPlane;
        }

        base.OnDetached();
    }

    /// <summary>
    /// Obtains the max distance from a BoundingBox to a camera in a specific position
    /// </summary>
    private static float GetMaxDistance(Vector3 cameraPos, BoundingBox boundingBox)
    {
        // GetCorners fills the caller's array with the box's eight corners. The farthest point of
        // a box from any position is one of its corners, so the largest corner distance is the
        // box's farthest reach.
        Vector3[] corners = new Vector3[8];
        boundingBox.GetCorners(corners);
        return corners.Max(corner => Vector3.Distance(cameraPos, corner));
    }

    private float CalculateOptimalFarPlane()
    {
        var cameraPosition = this.camera!.Position;
        // Floor of 10 units, so a scene with nothing measurable still yields a far plane of 20.
        float maxDistance = 10f;

        // Gaussian splats
        foreach (var gs in this.entityManager!.GetGaussianSplatsEntities().Where(s => s.IsEnabled))
        {
            var mesh = gs.FindComponent<GSplatMesh>();
            var t = gs.FindComponent<Transform3D>();
            if (mesh != null && mesh.BoundingBox.HasValue && t is not null)
            {
                // Local bounds are carried into world space with the entity's world matrix before
                // the distance is measured from the camera position.
                var bb = BoundingBox.Transform(mesh.BoundingBox.Value, t.WorldTransform);
                maxDistance = Math.Max(maxDistance, GetMaxDistance(cameraPosition, bb));
            }            
        }

        // Point clouds
        foreach (var pc in this.entityManager!.GetPointCloudEntities().Where(pc => pc.IsEnabled))
        {
            var drawable = pc.FindComponent<PointCloudDrawable>();
            var t = pc.FindComponent<Transform3D>();
            if (drawable != null && drawable.BoundingBox.HasValue && t is not null)
            {
                var bb = BoundingBox.Transform(drawable.BoundingBox.Value, t.WorldTransform);
                maxDistance = Math.Max(maxDistance, GetMaxDistance(cameraPosition, bb));
            }
        }

        // IFC Models
        foreach (var im in this.entityManager!.GetIFCModelsEntities().Where(im => im.IsEnabled))
        foreach (var mesh in im.ChildEntities)
        {
            // IFC models are measured per direct child, since each child carries its own
            // MeshComponent and Transform3D.
            var model = mesh.FindComponent<MeshComponent>();
            var t = mesh.FindComponent<Transform3D>();
            if (model != null && model.BoundingBox.HasValue && t is not null)
            {
                var bb = BoundingBox.Transform(model.BoundingBox.Value, t.WorldTransform);
                maxDistance = Math.Max(maxDistance, GetMaxDistance(cameraPosition, bb));
            }
        }

        return maxDistance + 10f; // Add 10 units
    }
}

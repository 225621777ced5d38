/*
 * Tracks one measurement point: whether it is placed, its position, its hover and drag state, and
 * the sphere entity that shows it. CreateEntity must run before UpdateTransform, since it caches
 * the transform and the back material component. Hover and drag are detected by casting the
 * caller's ray against a sphere at Position. That sphere's radius follows the same camera-based
 * scale as the drawn entity, so the pickable size matches the visible one. Reset clears placement
 * and drag state and hides the entity, but keeps it for reuse.
 */
using Evergine.Components.Graphics3D;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Prefabs;
using Evergine.Mathematics;
using Vector3 = Evergine.Mathematics.Vector3;

namespace Typhoon.Features.Measurement;

public class MeasurePoint
{
    /// <summary>
    /// Set only by Place and cleared only by Reset.
    /// </summary>
    public bool IsPlaced { get; private set; }

    public Vector3 Position { get; set; }

    public bool IsDragging { get; set; }

    public bool IsHover { get; set; }

    public bool IsShown
    {
        get
        {
            return this.entity != null && this.entity.IsEnabled;
        }
    }

    /// <summary>
    /// Unscaled diameter; both the drawn size and the pick radius are this value times the camera
    /// scale.
    /// </summary>
    private float diameter = 0.15f;
    private Transform3D entityTransform;
    private Entity entity;

    private MaterialComponent backMaterialComponent;
    private Material hoverMaterial;
    private Material normalMaterial;
    /// <summary>
    /// Saved when a drag starts so the caller can read it back through RetrievePreDragPosition.
    /// </summary>
    private Vector3 preDragPosition;

    /// <summary>
    /// IsHover and the current back material are left unchanged.
    /// </summary>
    public void Reset()
    {
        this.IsPlaced = false;
        this.IsDragging = false;

        if (this.entity != null)
        {
            this.entity.IsEnabled = false;
        }
    }

    public void Place(Vector3 currentPos)
    {
        this.Position = currentPos;
        this.IsPlaced = true;
    }

    public void ShowEntity(bool condition)
    {
        if (this.entity != null)
        {
            this.entity.IsEnabled = condition;
        }
    }

    /// <summary>
    /// Runs once; later calls return early. The material already on the child tagged
    /// measurePointBack is kept as the normal material that CheckHover restores.
    /// </summary>
    public void CreateEntity(Prefab pointPrefab, Material hover, Entity owner)
    {
        if (this.entity != null)
        {
            return;
        }

        this.entity = pointPrefab.Instantiate();
        this.entityTransform = this.entity.FindComponent<Transform3D>();
        this.backMaterialComponent = this.entity.FindComponentInChildren<MaterialComponent>(tag: "measurePointBack");
        this.normalMaterial = this.backMaterialComponent.Material;
        this.hoverMaterial = hover;
        owner.AddChild(this.entity);
    }

    /// <summary>
    /// An unplaced point follows currentPos; once placed it stays at Position and currentPos is
    /// ignored.
    /// </summary>
    public void UpdateTransform(Vector3 currentPos, Matrix4x4 cameraProjection, Vector3 cameraPosition, bool isOrtho)
    {
        var position = currentPos;
        if (this.IsPlaced)
        {
            position = this.Position;
        }

        this.entityTransform.Position = position;

        var scale = this.GetScaleByCameraPos(position, isOrtho, cameraProjection, cameraPosition);
        this.entityTransform.Scale = Vector3.One * this.diameter * scale;
    }

    public float GetSphereRadius(bool isOrtho, Matrix4x4 cameraProjection, Vector3 cameraPosition)
    {
        // Example: a perspective camera 5 units away gives scale 1, so the radius is 0.15 * 1 *
        // 0.5 = 0.075.
        return this.diameter * this.GetScaleByCameraPos(this.Position, isOrtho, cameraProjection, cameraPosition) * 0.5f;
    }

    /// <summary>
    /// Only starts a drag. A miss leaves IsDragging as it was, so a drag ends only through the
    /// caller or Reset.
    /// </summary>
    public void CheckDragging(Vector3 nearPoint, Vector3 rayDirection, bool isOrtho, Matrix4x4 cameraProjection, Vector3 cameraPosition)
    {
        var sphereRadius = this.GetSphereRadius(isOrtho, cameraProjection, cameraPosition);
        var hitted = this.RayToSphereDistance(nearPoint, rayDirection, this.Position, sphereRadius);
        if (hitted != null)
        {
            this.preDragPosition = this.Position;
            this.IsDragging = true;
        }
    }

    public Vector3 RetrievePreDragPosition()
    {
        return this.preDragPosition;
    }

    public void SetPreDragPosition(Vector3 position)
    {
        this.preDragPosition = position;
    }

    /// <summary>
    /// The back material is swapped only when the hover state flips, not on every call; the method
    /// returns the state after the check.
    /// </summary>
    public bool CheckHover(Vector3 nearPoint, Vector3 rayDirection, bool isOrtho, Matrix4x4 cameraProjection, Vector3 cameraPosition)
    {
        var sphereRadius = this.GetSphereRadius(isOrtho, cameraProjection, cameraPosition);
        var hitted = this.RayToSphereDistance(nearPoint, rayDirection, this.Position, sphereRadius);
        if (hitted != null)
        {
            if (!this.IsHover)
            {
                this.IsHover = true;

                if (this.backMaterialComponent != null)
                {
                    this.backMaterialComponent.Material = this.hoverMaterial;
                }
            }
        }
        else
        {
            if (this.IsHover)
            {
                this.IsHover = false;
                if (this.backMaterialComponent != null)
                {
                    this.backMaterialComponent.Material = this.normalMaterial;
                }
            }
        }

        return this.IsHover;
    }

    public float GetScaleByCameraPos(Vector3 position, bool isOrtho, Matrix4x4 cameraProjection, Vector3 cameraPosition)
    {
        float scaleInWorld = 1;
        if (isOrtho)
        {
            // Scale so that the point has the same dimensions independently of the screen size
            // Same rule as MeasureLine: ortho scale comes only from the projection, perspective
            // scale is distance / 5.
            scaleInWorld = 0.5f / cameraProjection.M22; //The 0.5 comes from the ortho definition
        }
        else
        {
            // Scale so that the point has the same dimensions independently of the object distance and screen size
            var distance = Vector3.Distance(cameraPosition, position);
            var distanceMeasureInWorld = 5;
            scaleInWorld = distance / distanceMeasureInWorld;
        }

        return scaleInWorld;
    }

    /// <summary>
    /// Compute the distance between the ray origin and intersection point.
    /// </summary>
    private float? RayToSphereDistance(Vector3 rayOrigin, Vector3 rayDirection, Vector3 sphereCenter, float sphereRadius)
    {
        // Ray–sphere quadratic with its leading term taken as 1, so rayDirection is treated as
        // unit length; b is half the linear term and c is the constant term.
        Vector3 m = rayOrigin - sphereCenter;
        float b = Vector3.Dot(m, rayDirection);
        float c = Vector3.Dot(m, m) - (sphereRadius * sphereRadius);

        // Check if ray origin is outside of sphere and pointing away from it
        if (c > 0 && b > 0)
        {
            return null;
        }

        // Discriminant
        float discr = (b * b) - c;

        if (discr < 0)
        {
            return null;
        }

        // The smaller root is the near hit. Example: origin 3 units from the centre, facing it,
        // radius 1 gives b = -3, c = 8, discr = 1, t = 2. A negative t means the origin is inside,
        // so t is clamped to 0 and still counts as a hit.
        var t = -b - MathF.Sqrt(discr);

        if (t < 0)
        {
            t = 0;
        }

        return t;
    }
}

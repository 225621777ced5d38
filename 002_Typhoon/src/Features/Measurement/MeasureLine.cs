/*
 * Draws a two-point line between measured positions. When built with a label, it also shows a text
 * entity at the line's midpoint giving the length in the current unit. CreateMeasureLine must run
 * first: it instantiates the prefabs, caches the LineMesh, text mesh and transforms that every
 * later call uses, and parents both entities. UpdateLine then moves the endpoints, rescales
 * thickness and label from the camera, and rewrites the text. ShowEntity, Reset and IsShown only
 * toggle or read the enabled flags, and ChangeUnit picks the unit used by the next text update.
 */
using Evergine.Common.Graphics;
using Evergine.Components.Fonts;
using Evergine.Components.Primitives;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Prefabs;
using Evergine.Mathematics;
using System.Globalization;
using System.Text;
using Vector3 = Evergine.Mathematics.Vector3;

namespace Typhoon.Features.Measurement;

public class MeasureLine
{
    private Entity entity;
    private Entity textEntity;
    /// <summary>
    /// Starts at the enum's default (zero) value and changes only through ChangeUnit.
    /// </summary>
    private Units currentUnit;
    /// <summary>
    /// Base thickness in world units; UpdateScale multiplies it by the camera scale factor of each
    /// endpoint.
    /// </summary>
    public float Thickness = 0.025f;
    /// <summary>
    /// Base label scale; UpdateLine multiplies it by the camera scale factor of the midpoint.
    /// </summary>
    public float TextSize = 0.1f;

    private Transform3D textTransform;
    private Transform3D textBackgroundTransform;
    private Text3DMesh textMesh;
    private LineMesh lineMesh;
    /// <summary>
    /// Fixed at construction; when false no text entity is created or updated.
    /// </summary>
    private bool hasLabel;

    public MeasureLine(bool hasLabel)
    {
        this.hasLabel = hasLabel;
    }

    /// <summary>
    /// False until CreateMeasureLine has created the line entity.
    /// </summary>
    public bool IsShown()
    {
        var ret = false;
        if (this.entity != null)
        {
            ret = this.entity.IsEnabled;
        }

        return ret;
    }

    public Entity GetLineEntity()
    {
        return this.entity;
    }

    /// <summary>
    /// The label copies the line's resulting enabled state rather than reading the argument itself.
    /// </summary>
    public void ShowEntity(bool condition)
    {
        if (this.entity != null)
        {
            this.entity.IsEnabled = condition;
        }

        if (this.hasLabel && this.textEntity != null)
        {
            this.textEntity.IsEnabled = this.entity.IsEnabled;
        }
    }

    /// <summary>
    /// Disables but keeps both entities, so a later ShowEntity(true) reuses them without
    /// instantiating again.
    /// </summary>
    public void Reset()
    {
        if (this.entity != null)
        {
            this.entity.IsEnabled = false;
        }

        if (this.textEntity != null)
        {
            this.textEntity.IsEnabled = false;
        }
    }

    /// <summary>
    /// Moves to the next Units value by its integer value and wraps to the first after the last;
    /// the label text only changes on the next UpdateLine.
    /// </summary>
    public void ChangeUnit()
    {
        var units = Enum.GetValues(typeof(Units));
        var nextIndex = ((int)this.currentUnit + 1) % units.Length;
        this.currentUnit = (Units)units.GetValue(nextIndex);
    }

    /// <summary>
    /// Runs once: later calls return early because the line entity already exists. Both line points
    /// start at the origin until UpdateLine moves them.
    /// </summary>
    public void CreateMeasureLine(Prefab linePrefab, Prefab textPrefab, Entity parent)
    {
        if (this.entity != null)
        {
            return;
        }

        this.entity = linePrefab.Instantiate();
        this.lineMesh = this.entity.FindComponent<LineMesh>();
        // Both endpoints share this color.
        var color = new Color("0089FFFF");

        //Update transform
        this.lineMesh.LinePoints = new List<LinePointInfo>()
        {
            new()
            {
                Color = color,
                Position = Vector3.Zero,
                Thickness = this.Thickness,
            },

            new()
            {
                Color = color,
                Position = Vector3.Zero,
                Thickness = this.Thickness,
            },

        };
        parent.AddChild(this.entity);

        // The label children are found by the tags measureTextContent and measureTextBackground,
        // so the text prefab must carry both.
        if (this.hasLabel && this.textEntity == null)
        {
            this.textEntity = textPrefab.Instantiate();
            this.textTransform = this.textEntity.FindComponent<Transform3D>();
            this.textMesh = this.textEntity.FindComponentInChildren<Text3DMesh>(tag: "measureTextContent");
            this.textBackgroundTransform = this.textEntity.FindComponentInChildren<Transform3D>(tag: "measureTextBackground");
            parent.AddChild(this.textEntity);
        }
    }

    /// <summary>
    /// Writes straight into the cached LineMesh and label components, so CreateMeasureLine must
    /// have run.
    /// </summary>
    public void UpdateLine(Vector3 start, Vector3 end, bool isOrtho, Matrix4x4 cameraProjection, Vector3 cameraPosition)
    {
        this.lineMesh.LinePoints[0].Position = start;
        this.lineMesh.LinePoints[1].Position = end;

        // Positions are set first because UpdateScale reads each endpoint's own position to scale
        // its thickness.
        this.UpdateScale(isOrtho, cameraProjection, cameraPosition);

        this.lineMesh.Refresh();

        //update text
        if (this.hasLabel)
        {
            var middlePoint = Vector3.Lerp(start, end, 0.5f);
            this.textTransform.Position = middlePoint;
            // Example: a midpoint 10 units from a perspective camera gives scale 2, so the label
            // scale is 0.1 * 2 = 0.2.
            this.textTransform.Scale = Vector3.One * this.TextSize * this.GetScaleByPos(isOrtho, cameraProjection, cameraPosition, middlePoint);

            this.textMesh.Text = this.GetConvertedLengthText(Vector3.Distance(start, end));
            var textSize = this.textMesh.TextSize;
            // The background covers 1.5 times the text extents in X and Y with depth 1; text size
            // (0.4, 0.1) gives (0.6, 0.15, 1).
            this.textBackgroundTransform.LocalScale = (Vector3.UnitX * Math.Abs(textSize.X) * 1.5f) + (Vector3.UnitY * Math.Abs(textSize.Y) * 1.5f) + Vector3.UnitZ;
        }
    }

    /// <summary>
    /// Each endpoint gets its own thickness. A line running away from a perspective camera is
    /// therefore thicker at the far end.
    /// </summary>
    public void UpdateScale(bool isOrtho, Matrix4x4 cameraProjection, Vector3 cameraPosition)
    {
        var line0Point = this.lineMesh.LinePoints[0];
        line0Point.Thickness = this.Thickness * this.GetScaleByPos(isOrtho, cameraProjection, cameraPosition, line0Point.Position);

        var line1Point = this.lineMesh.LinePoints[1];
        line1Point.Thickness = this.Thickness * this.GetScaleByPos(isOrtho, cameraProjection, cameraPosition, line1Point.Position);

        this.lineMesh.Refresh();
    }

    /// <summary>
    /// Uses two decimals and the invariant culture, so the separator is always a dot. For 2 m this
    /// gives "2.00 m", "78.74 in" (2 * 39.3701) or "6.56 ft" (2 * 3.28084).
    /// </summary>
    public string GetConvertedLengthText(float lengthInMeters)
    {
        var culture = CultureInfo.InvariantCulture;
        float value;
        string unitText;

        switch (this.currentUnit)
        {
            case Units.Meters:
                value = lengthInMeters;
                unitText = "m";
                break;
            case Units.Inches:
                value = lengthInMeters * 39.3701f;
                unitText = "in";
                break;
            case Units.Feets:
                value = lengthInMeters * 3.28084f;
                unitText = "ft";
                break;
            // Any other enum value falls back to meters.
            default:
                value = lengthInMeters;
                unitText = "m";
                break;
        }

        var sb = new StringBuilder();
        sb.Append(value.ToString("F2", culture));
        sb.Append(" ");
        sb.Append(unitText);

        return sb.ToString();
    }

    /// <summary>
    /// Perspective scale grows linearly with distance: 5 units gives 1, 10 gives 2 and 0 gives 0.
    /// Orthographic scale depends only on the projection's M22, so it is the same for every
    /// position.
    /// </summary>
    private float GetScaleByPos(bool isOrtho, Matrix4x4 cameraProjection, Vector3 cameraPosition, Vector3 position)
    {
        float scaleInWorld = 1;
        if (isOrtho)
        {
            scaleInWorld = 0.5f / cameraProjection.M22;
        }
        else
        {
            var distance = Vector3.Distance(cameraPosition, position);
            var distanceMeasureInWorld = 5;
            scaleInWorld = distance / distanceMeasureInWorld;
        }

        return scaleInWorld;
    }
}

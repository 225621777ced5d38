/*
 * Lets the caller supply the line points directly and choose the line type and whether the ends
 * join, rebuilding the mesh when any of these is set while attached. When the editor changes the
 * LinePoints collection, callbacks handle the update: new items are seeded from the last existing
 * point, and every addition, update, deletion or reorder calls Refresh.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Components.Primitives
{
    /// <summary>
    /// This class create a line mesh from a list of segments.
    /// </summary>
    public class LineMesh : LineMeshBase
    {
        #region Properties
        /// <summary>
        /// Line point list.
        /// </summary>
        public List<LinePointInfo> LinePoints
        {
            get => this.linePoints;
            set
            {
                // There is no equality check here, so assigning even the same list rebuilds when
                // attached. The list is kept by reference, so editing it in place does not change
                // the mesh until a rebuild is triggered.
                this.linePoints = value;

                // Refresh the mesh
                if (this.IsAttached)
                {
                    this.RefreshMeshes();
                }
            }
        }

        /// <summary>
        /// The type of the line to draw
        /// </summary>
        [RenderProperty(CustomPropertyName = "Line Type", Tooltip = "The type of the line to draw. Use LineStrip to compose the line connecting the dots. Use LineList to compose the line with isolated, straight line segments")]
        public LineType LineType
        {
            get => this.lineType;
            set
            {
                if (this.lineType != value)
                {
                    // Changing the type or the loop flag reshapes the mesh from the same points,
                    // so both rebuild immediately when attached.
                    this.lineType = value;

                    // Refresh the mesh
                    if (this.IsAttached)
                    {
                        this.RefreshMeshes();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the first and last positions are connected.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Is Loop", Tooltip = "Enable this to connect the first and last positions of the line. This forms a closed loop.")]
        public bool IsLoop
        {
            get => this.isLoop;
            set
            {
                if (this.isLoop != value)
                {
                    this.isLoop = value;

                    // Refresh the mesh
                    if (this.IsAttached)
                    {
                        this.RefreshMeshes();
                    }
                }
            }
        }
        #endregion

        #region CollectionChange

        /// <summary>
        /// Supplies the default value for an item added to LinePoints from the editor.
        /// </summary>
        [CollectionChangeCallback(PropertyName = "LinePoints", Type = CollectionChangeCallback.OperationType.NewItemInstance)]
        internal LinePointInfo CreateNewItemInstance()
        {
            LinePointInfo linePointInfo = new LinePointInfo()
            {
                Color = Color.White,
                Position = Vector3.Zero,
                Thickness = 0.1f,
            };

            // When a point already exists, the new one copies its colour and thickness and sits
            // 0.5 further along X, so a last point at (1, 2, 3) gives (1.5, 2, 3); an empty list
            // keeps the defaults.
            if (this.linePoints.Any())
            {
                var lastElement = this.linePoints.Last();
                linePointInfo.Color = lastElement.Color;
                linePointInfo.Position = lastElement.Position + new Vector3(0.5f, 0, 0);
                linePointInfo.Thickness = lastElement.Thickness;
            }

            return linePointInfo;
        }

        /// <summary>
        /// Every collection callback calls Refresh whatever the change or item, so any edit made
        /// through the editor rebuilds the whole line.
        /// </summary>
        [CollectionChangeCallback(PropertyName = "LinePoints", Type = CollectionChangeCallback.OperationType.Addition)]
        internal void AddedItems(IEnumerable<CollectionChangeCallback.CollectionItem> items) => this.Refresh();

        [CollectionChangeCallback(PropertyName = "LinePoints", Type = CollectionChangeCallback.OperationType.Update)]
        internal void UpdatedItem(CollectionChangeCallback.CollectionItem item) => this.Refresh();

        [CollectionChangeCallback(PropertyName = "LinePoints", Type = CollectionChangeCallback.OperationType.Deletion)]
        internal void DeletedItems(IEnumerable<CollectionChangeCallback.CollectionItem> items) => this.Refresh();

        [CollectionChangeCallback(PropertyName = "LinePoints", Type = CollectionChangeCallback.OperationType.Reordering)]
        internal void ReorderedItems(CollectionChangeCallback.CollectionItem item, int fromIndex) => this.Refresh();
        #endregion
    }
}

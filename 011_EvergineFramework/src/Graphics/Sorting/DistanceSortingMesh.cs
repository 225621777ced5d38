namespace Evergine.Framework.Graphics.Sorting
{
    using System.Runtime.CompilerServices;
    using Evergine.Common.Collections;
    using Evergine.Common.Graphics;
    using Evergine.Mathematics;

    /// <summary>
    /// Default sorting mesh based on renderstate order and distance.
    /// </summary>
    /// <remarks>
    /// Sort key layout:
    /// [63..54][53..44][43..34][33..24][23..14]
    /// [63..54] render state orderdered by layer and then renderlayer
    /// [53..44] bias minus sign in bit 9 and value from 0 to 511.
    /// [43..34] Material hash id. Front to back only
    /// [33..24] Input layout hash id. Front to back only
    /// [23..0]  Distance to camera stored as the upper 24 bits of a sortable float.
    /// Back to front puts the distance at [43..20], above material [19..10] and layout [9..0].
    /// </remarks>
    public class DistanceSortingMesh : SortingMesh
    {
        /// <summary>
        /// Each field is 10 bits wide. Adding 512 moves signed values from -512..511 into 0..1023,
        /// so negative orders and biases sort before positive ones.
        /// </summary>
        private const int RenderStateOrderSize = 10;
        private const int RenderStateOrderSizeOffset = 1 << (RenderStateOrderSize - 1);
        private const int OrderBiasSize = 10;
        private const int OrderBiasOffset = 1 << (OrderBiasSize - 1);
        private const int MaterialHashSize = 10;
        private const int InputLayoutHashSize = 10;
        private const int DistanceSize = 8 * 3;

        /// <summary>
        /// Fields are packed from the top bit down: render state at bit 54, bias at 44, then 34 and
        /// 24 for the material and layout in the front-to-back layout.
        /// </summary>
        private const int RenderStateOrderShift = 64 - RenderStateOrderSize;
        private const int OrderBiasShift = RenderStateOrderShift - OrderBiasSize;
        private const int OpaqueMaterialHashShift = OrderBiasShift - MaterialHashSize;
        private const int OpaqueInputLayoutHashShift = OpaqueMaterialHashShift - InputLayoutHashSize;
        /// <summary>
        /// In the back-to-front layout, distance sits at bits 20..43, above material (10..19) and
        /// layout (0..9). Farther objects therefore win over material grouping.
        /// </summary>
        private const int AlphaDistanceShift = 20;
        private const int AlphaMaterialHashShift = AlphaDistanceShift - MaterialHashSize;

        private const ulong OrderBiasMask = (1UL << MaterialHashSize) - 1UL;
        private const ulong MaterialHashMask = (1UL << MaterialHashSize) - 1UL;
        private const ulong InputLayoutHashMask = (1UL << InputLayoutHashSize) - 1UL;
        private const ulong DistanceMask = (1UL << DistanceSize) - 1UL;

        /// <summary>
        /// Dropping the low 8 of the 32 encoded bits leaves 24 bits. These fit below bit 24, or
        /// between bits 20 and 43.
        /// </summary>
        private const int DistanceShift = 8;

        /// <summary>
        /// Encode distance.
        /// </summary>
        /// <param name="distance">The real distance</param>
        /// <returns>The encoded distance.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe uint EncodeDistance(float distance)
        {
            uint distanceBits = *(uint*)&distance;      // Same as BitConverter.SingleToInt32Bits
            // Negative floats get every bit flipped and positive ones only the sign bit, so
            // unsigned order matches float order. For example, 1.0f (0x3F800000) becomes
            // 0xBF800000 and -1.0f becomes 0x407FFFFF, which is smaller.
            uint signMask = (uint)(-(distanceBits >> (32 - 1)) | int.MinValue);
            uint signedValue = distanceBits ^ signMask;

            return signedValue;
        }

        /// <inheritdoc />
        public override void FillSortingKeys(DrawContext drawContext, FastList<RenderObjectInfo> renderObjects, int count, int offset, SortKey[] sortKeys)
        {
            var near = drawContext.BoundingFrustum.Near;

            Vector3 position;

            // count is used as the exclusive end index, not as a number of items after offset.
            for (int i = offset; i < count; i++)
            {
                var renderMesh = renderObjects[i];

                SortMode bias = renderMesh.SortMode;
                ulong sortKey;

                if (renderMesh.IsSortKeyDirty)
                {
                    if (!renderMesh.IsReady)
                    {
                        // Objects that are not ready get a zero key and no distance.
                        renderMesh.SortKey = 0;
                        continue;
                    }

                    bias = renderMesh.SortMode;

                    // The render state order is not masked, so bits beyond the tenth fall off the
                    // top of the 64-bit key.
                    uint renderStateOrderId = (uint)(renderMesh.RenderStateOrder + RenderStateOrderSizeOffset);
                    uint renderStateBias = (uint)(renderMesh.OrderBias + OrderBiasOffset);
                    // Only the low 10 bits of each id are kept, so ids that differ by a multiple
                    // of 1024 share a slot.
                    uint materialKeyId = renderMesh.MaterialID;
                    uint layoutKeyId = renderMesh.InputLayoutID;

                    switch (bias)
                    {
                        case SortMode.FrontToBack:
                            sortKey = ((ulong)renderStateOrderId << RenderStateOrderShift) |
                                      ((renderStateBias & OrderBiasMask) << OrderBiasShift) |
                                      ((materialKeyId & MaterialHashMask) << OpaqueMaterialHashShift) |
                                      ((layoutKeyId & InputLayoutHashMask) << OpaqueInputLayoutHashShift);
                            break;
                        case SortMode.BackToFront:
                            sortKey = ((ulong)renderStateOrderId << RenderStateOrderShift) |
                                      ((renderStateBias & OrderBiasMask) << OrderBiasShift) |
                                      ((materialKeyId & MaterialHashMask) << AlphaMaterialHashShift) |
                                      (layoutKeyId & InputLayoutHashMask);
                            break;
                        case SortMode.None:
                        default:
                            sortKey = ((ulong)renderStateOrderId << RenderStateOrderShift) |
                                      ((renderStateBias & OrderBiasMask) << OrderBiasShift) |
                                      ((materialKeyId & MaterialHashMask) << AlphaMaterialHashShift) |
                                      (layoutKeyId & InputLayoutHashMask);
                            break;
                    }

                    // The key is stored before distance is added so the cached value does not
                    // depend on the camera. Distance is merged on every call.
                    renderMesh.SortKey = sortKey;
                }
                else
                {
                    sortKey = renderMesh.SortKey;
                }

                if (bias != SortMode.None)
                {
                    // Distance
                    position = renderMesh.Transform.Translation;
                    // The distance is signed relative to the near plane, so objects behind it
                    // encode below those in front.
                    uint distanceKey = EncodeDistance(near.PointDistance(ref position));

                    switch (bias)
                    {
                        case SortMode.BackToFront:
                            // Inverting makes farther objects produce smaller keys, so they come
                            // first.
                            distanceKey = ~distanceKey;
                            sortKey |= ((ulong)distanceKey >> DistanceShift) << AlphaDistanceShift;
                            break;
                        case SortMode.FrontToBack:
                            sortKey |= distanceKey >> DistanceShift;
                            break;
                    }
                }

                // i is kept so each sorted key can be mapped back to its entry in renderObjects.
                sortKeys[i] = new SortKey(sortKey, i);
            }
        }
    }
}

/*
 * Extends the sorter contract with a call that passes an order texture and its size.
 */
using Evergine.Common.Graphics;
using System.Drawing;

namespace Evergine.GaussianSplatting.Sorter;

public interface IGSplatGpuSorter : IGSplatSorter
{
    void SetOrderTexture(Texture splatOrderTexture, Size textureSize);
}

/*
 * Holds a saved scene's camera plus separate BaseData lists for point clouds, IFC models, Gaussian
 * splats and segmentation objects.
 */
using System.Collections.Generic;

namespace Typhoon.Features.Serialization
{
    public class TyphoonScene
    {
        public Camera Camera;
        public List<BaseData> PointClouds;
        public List<BaseData> IFCModels;
        public List<BaseData> GaussianSplats;
        public List<BaseData> SegmentationObjects;
    }
}

/*
 * Holds the fixed asset IDs that the Gaussian splat code loads by. For example, the view-data
 * preprocessor passes GSplatViewDataPreprocessor to AssetsService.Load to get its compute effect.
 */
using System;

namespace Evergine.GaussianSplatting
{
    public sealed class GSplatResourceIDs
    {
        public static readonly Guid GSplatLayer = new Guid("214c7a82-ad0d-45d4-91c7-8af6a206724b");
        public static readonly Guid GSplatPointLayer = new Guid("eed8b37c-e336-427d-b53b-4306ad1796f7");
        public static readonly Guid GSplatEffect = new Guid("600243df-cd10-43ef-aec0-ce3c680821dd");
        public static readonly Guid GSplatPointEffect = new Guid("0cd913ab-a39c-400f-81d5-e9f50b763b7f");
        public static readonly Guid GSplatViewDataPreprocessor = new Guid("0df93f53-5d30-4f21-b9d4-65754cc1a5a4");
    }
}

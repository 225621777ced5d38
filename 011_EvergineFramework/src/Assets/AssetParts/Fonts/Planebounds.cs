namespace Evergine.Framework.Assets.AssetParts.Fonts
{
    /// <summary>
    /// Plane-space rectangle of one glyph.
    /// </summary>
    public class Planebounds
    {
        public float left { get; set; }

        public float bottom { get; set; }

        public float right { get; set; }

        public float top { get; set; }
    }        
}

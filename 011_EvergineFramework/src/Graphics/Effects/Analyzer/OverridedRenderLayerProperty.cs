/*
 * Names a render layer property to override; the value is null unless the constructor is given
 * one.
 */
namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public struct OverridedRenderLayerProperty
    {
        public string Name;
        public string Value;

        public OverridedRenderLayerProperty(string name, string value = null)
        {
            this.Name = name;
            this.Value = value;
        }
    }
}

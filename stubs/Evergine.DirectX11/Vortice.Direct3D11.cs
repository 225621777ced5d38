// Plain stand-in: the Direct3D 11 objects the renderer binds; no native object stands behind them.
using Evergine.Common.Graphics;

namespace Vortice.Direct3D11
{
    /// <summary>
    /// Base of the stand-in device objects: each knows the resource it was made for.
    /// </summary>
    public abstract class ID3D11DeviceChild
    {
        protected ID3D11DeviceChild(object owner)
        {
            this.Owner = owner;
        }

        /// <summary>
        /// Gets the engine object this device object belongs to.
        /// </summary>
        public object Owner { get; }
    }

    public class ID3D11Buffer : ID3D11DeviceChild
    {
        public ID3D11Buffer(GraphicsResource owner)
            : base(owner)
        {
        }
    }

    public class ID3D11ShaderResourceView : ID3D11DeviceChild
    {
        public ID3D11ShaderResourceView(GraphicsResource owner)
            : base(owner)
        {
        }
    }

    public class ID3D11UnorderedAccessView : ID3D11DeviceChild
    {
        public ID3D11UnorderedAccessView(GraphicsResource owner)
            : base(owner)
        {
        }
    }

    public class ID3D11SamplerState : ID3D11DeviceChild
    {
        public ID3D11SamplerState(GraphicsResource owner)
            : base(owner)
        {
        }
    }
}

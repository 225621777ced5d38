using System;
using System.Collections.Generic;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// The binding layout of a resource set, created from a <see cref="ResourceLayoutDescription"/>.
    /// </summary>
    public abstract class ResourceLayout : IDisposable
    {
        public ResourceLayoutDescription Description;

        protected ResourceLayout(ref ResourceLayoutDescription description)
        {
            this.Description = description;
        }

        public abstract void Dispose();
    }

    /// <summary>
    /// A set of resources bound together, matching a <see cref="ResourceLayout"/> element by element.
    /// </summary>
    public abstract class ResourceSet : IDisposable
    {
        protected string name;

        public ResourceSetDescription Description;

        protected ResourceSet(ref ResourceSetDescription description)
        {
            this.Description = description;
        }

        public abstract string Name { get; set; }

        /// <summary>
        /// Adds a barrier for each bound buffer and texture (the texture of a view) with the use the
        /// layout gives it.
        /// </summary>
        public virtual void CollectBarriers(List<Buffer.Barrier> bufferBarriers, List<Texture.Barrier> textureBarriers)
        {
            var resources = this.Description.Resources;
            var elements = this.Description.Layout?.Description.Elements;
            if (resources == null || elements == null)
            {
                return;
            }

            for (int i = 0; i < resources.Length && i < elements.Length; i++)
            {
                ref var element = ref elements[i];
                switch (resources[i])
                {
                    case Buffer buffer:
                        bufferBarriers.Add(new Buffer.Barrier(buffer, element.Type, element.Stages));
                        break;
                    case Texture texture:
                        textureBarriers.Add(new Texture.Barrier(texture, element.Type, element.Stages));
                        break;
                    case TextureView view:
                        textureBarriers.Add(new Texture.Barrier(view.Texture, element.Type, element.Stages));
                        break;
                }
            }
        }

        public abstract void Dispose();
    }
}

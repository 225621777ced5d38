// working replacement: the container and its Microsoft DI adapter, resolving through the served Microsoft.Extensions.DependencyInjection.
using System;
using Microsoft.Extensions.DependencyInjection;

namespace DryIoc
{
    /// <summary>
    /// Container that takes its registrations from an IServiceCollection and builds the service
    /// provider from them.
    /// </summary>
    public class Container
    {
        private readonly IServiceCollection services;

        public Container()
            : this(new ServiceCollection())
        {
        }

        internal Container(IServiceCollection services)
        {
            this.services = services;
        }

        internal Container With(IServiceCollection registrations)
        {
            IServiceCollection merged = new ServiceCollection();
            foreach (var descriptor in this.services)
            {
                merged.Add(descriptor);
            }

            foreach (var descriptor in registrations)
            {
                merged.Add(descriptor);
            }

            return new Container(merged);
        }

        /// <summary>
        /// Builds the provider; singletons are created once per provider, transients on every
        /// resolve, and unregistered services resolve to null through GetService.
        /// </summary>
        public IServiceProvider BuildServiceProvider()
        {
            return this.services.BuildServiceProvider();
        }
    }
}

namespace DryIoc.Microsoft.DependencyInjection
{
    using global::Microsoft.Extensions.DependencyInjection;

    public static class DryIocAdapter
    {
        /// <summary>
        /// Returns a container holding the container's registrations followed by the given ones.
        /// </summary>
        public static Container WithDependencyInjectionAdapter(this Container container, IServiceCollection descriptors)
        {
            return container.With(descriptors);
        }
    }
}

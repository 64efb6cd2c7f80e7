// Stand-in for FreshMvvm's FreshIOC: one container that keeps the instance registered for each
// type and hands it back on Resolve.
using System;
using System.Collections.Generic;

namespace FreshMvvm
{
    public interface IFreshIOC
    {
        void Register<RegisterType>(RegisterType instance) where RegisterType : class;

        ResolveType Resolve<ResolveType>() where ResolveType : class;
    }

    public static class FreshIOC
    {
        public static IFreshIOC Container { get; } = new InstanceContainer();
    }

    /// <summary>
    /// Registering a type again replaces its instance. Resolving a type nothing registered throws,
    /// as FreshIOC's TinyIoC container does for an interface.
    /// </summary>
    class InstanceContainer : IFreshIOC
    {
        readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public void Register<RegisterType>(RegisterType instance) where RegisterType : class
        {
            lock (instances)
                instances[typeof(RegisterType)] = instance;
        }

        public ResolveType Resolve<ResolveType>() where ResolveType : class
        {
            lock (instances)
            {
                if (instances.TryGetValue(typeof(ResolveType), out var instance))
                    return (ResolveType)instance;
            }
            throw new InvalidOperationException("Unable to resolve type: " + typeof(ResolveType).FullName);
        }
    }
}

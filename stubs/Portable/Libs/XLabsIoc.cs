// Stand-in for XLabs.Ioc: Resolver, IResolver, SimpleContainer (XLabs 2.x).
using System;
using System.Collections.Generic;

namespace XLabs.Ioc
{
    public partial interface IResolver
    {
        T Resolve<T>() where T : class;
        object Resolve(Type type);
    }

    public static partial class Resolver
    {
        static IResolver resolver;

        public static bool IsSet => resolver != null;

        public static void SetResolver(IResolver value)
        {
            if (resolver != null) throw new InvalidOperationException("Resolver already set.");
            resolver = value;
        }

        public static void ResetResolver(IResolver value) => resolver = value;

        public static T Resolve<T>() where T : class
        {
            if (resolver == null) throw new InvalidOperationException("Resolver not set.");
            return resolver.Resolve<T>();
        }
    }

    // The last registration of a type wins.
    public partial class SimpleContainer : IResolver
    {
        readonly Dictionary<Type, Func<IResolver, object>> services = new Dictionary<Type, Func<IResolver, object>>();

        public SimpleContainer Register<T>(T instance) where T : class { services[typeof(T)] = r => instance; return this; }
        public SimpleContainer Register<T, TImpl>() where T : class where TImpl : class, T { services[typeof(T)] = r => Activator.CreateInstance<TImpl>(); return this; }
        public SimpleContainer Register<T>(Func<IResolver, T> func) where T : class { services[typeof(T)] = func; return this; }
        public IResolver GetResolver() => this;

        public object Resolve(Type type)
        {
            Func<IResolver, object> factory;
            return services.TryGetValue(type, out factory) ? factory(this) : null;
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));
    }
}

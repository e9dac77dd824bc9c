// Stand-in for FreshMvvm's FreshIOC: a small container of registrations by type and name that
// builds classes through the constructor whose parameters it can resolve.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FreshMvvm
{
    public static class FreshIOC
    {
        public static FreshIOCContainer Container { get; } = new FreshIOCContainer();
    }

    public class FreshIOCContainer
    {
        private readonly Dictionary<(Type, string), Func<object>> _registrations = new Dictionary<(Type, string), Func<object>>();

        public void Register<T>(T instance, string name = "") where T : class
            => _registrations[(typeof(T), name)] = () => instance;

        public T Resolve<T>(string name = "") where T : class => (T)Resolve(typeof(T), name);

        public object Resolve(Type type, string name = "")
        {
            if (_registrations.TryGetValue((type, name), out var factory))
                return factory();
            if (type.IsAbstract || type.IsInterface)
                throw new InvalidOperationException("Nothing is registered for " + type.FullName + (name == "" ? "" : " named " + name));
            return Build(type);
        }

        private object Build(Type type)
        {
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .First(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }

        private bool CanResolve(Type type)
            => _registrations.ContainsKey((type, "")) || (!type.IsAbstract && !type.IsInterface && !type.IsPrimitive && type != typeof(string));
    }
}

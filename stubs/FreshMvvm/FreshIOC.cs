// Stand-in for FreshMvvm's FreshIOC: the container that App registers its services in and that
// page models are created from, with their services injected through their constructors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FreshMvvm
{
    public static class FreshIOC
    {
        public static FreshIOCContainer Container { get; } = new FreshIOCContainer();
    }

    public class FreshIOCContainer
    {
        private readonly object _gate = new object();
        private readonly Dictionary<Type, Lazy<object>> _singletons = new Dictionary<Type, Lazy<object>>();

        /// <summary>
        /// Registers T as a singleton, created on its first Resolve with its constructor's
        /// parameters resolved from this container. Registering T again replaces the instance.
        /// </summary>
        public void Register<T>() where T : class
        {
            lock (_gate)
            {
                _singletons[typeof(T)] = new Lazy<object>(() => Create(typeof(T), new HashSet<Type>()));
            }
        }

        /// <summary>
        /// A registered T is its singleton; any other concrete class is created anew with its
        /// constructor's parameters resolved from this container.
        /// </summary>
        public T Resolve<T>() where T : class => (T)Resolve(typeof(T), new HashSet<Type>());

        internal object Resolve(Type type) => Resolve(type, new HashSet<Type>());

        private object Resolve(Type type, HashSet<Type> resolving)
        {
            Lazy<object> singleton;
            lock (_gate)
            {
                _singletons.TryGetValue(type, out singleton);
            }
            return singleton != null ? singleton.Value : Create(type, resolving);
        }

        private object Create(Type type, HashSet<Type> resolving)
        {
            var info = type.GetTypeInfo();
            if (info.IsAbstract || info.IsInterface)
                throw new InvalidOperationException($"{type.FullName} is not registered and can't be created.");
            if (!resolving.Add(type))
                throw new InvalidOperationException($"{type.FullName} depends on itself through its constructor.");

            try
            {
                var constructor = type.GetConstructors()
                    .OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault();
                if (constructor == null)
                    throw new InvalidOperationException($"{type.FullName} has no public constructor.");

                var arguments = constructor.GetParameters()
                    .Select(p => Resolve(p.ParameterType, resolving))
                    .ToArray();
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            finally
            {
                resolving.Remove(type);
            }
        }
    }
}

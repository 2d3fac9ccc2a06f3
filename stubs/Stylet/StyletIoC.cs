// Stands in for the Stylet library: own code written from NorroRa's callers, not from Stylet.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace StyletIoC
{
    /// <summary>
    /// Only Get&lt;T&gt; is offered here; StyletIoC's IContainer also has members such as GetAll,
    /// BuildUp and a Get that takes a key.
    /// </summary>
    public interface IContainer
    {
        T Get<T>();
    }

    /// <summary>Collects bindings (Bind&lt;IFoo&gt;().To&lt;Foo&gt;().InSingletonScope(), ...) and builds a container.</summary>
    public class StyletIoCBuilder
    {
        private readonly List<BindingBuilder> bindings = new List<BindingBuilder>();

        public BindingBuilder Bind<TService>()
        {
            BindingBuilder binding = new BindingBuilder(typeof(TService));
            bindings.Add(binding);
            return binding;
        }

        public IContainer BuildContainer()
        {
            return new Container(bindings);
        }
    }

    public class BindingBuilder
    {
        internal BindingBuilder(Type serviceType)
        {
            ServiceType = serviceType;
            ImplementationType = serviceType;
        }

        internal Type ServiceType { get; }

        internal Type ImplementationType { get; private set; }

        internal bool IsAbstractFactory { get; private set; }

        internal bool IsSingleton { get; private set; }

        public BindingBuilder To<TImplementation>()
        {
            if (!ServiceType.IsAssignableFrom(typeof(TImplementation)))
            {
                throw new InvalidOperationException($"{typeof(TImplementation)} does not implement {ServiceType}.");
            }
            ImplementationType = typeof(TImplementation);
            return this;
        }

        public BindingBuilder ToSelf()
        {
            return this;
        }

        /// <summary>The container implements the interface: each method returns a new instance of its return type.</summary>
        public void ToAbstractFactory()
        {
            if (!ServiceType.IsInterface)
            {
                throw new InvalidOperationException($"{ServiceType} must be an interface to be an abstract factory.");
            }
            IsAbstractFactory = true;
        }

        public void InSingletonScope()
        {
            IsSingleton = true;
        }
    }

    internal sealed class Container : IContainer
    {
        [ThreadStatic]
        private static HashSet<Type> typesBeingBuilt;

        private readonly Dictionary<Type, Registration> registrations = new Dictionary<Type, Registration>();

        public Container(IEnumerable<BindingBuilder> bindings)
        {
            // A later binding of the same service replaces an earlier one.
            foreach (BindingBuilder binding in bindings)
            {
                // StyletIoC keeps every binding of a service so that GetAll can return them all;
                // here only the last binding of a service survives.
                registrations[binding.ServiceType] = new Registration(binding);
            }
        }

        public T Get<T>()
        {
            return (T)Get(typeof(T));
        }

        public object Get(Type type)
        {
            Registration registration;
            lock (registrations)
            {
                if (!registrations.TryGetValue(type, out registration))
                {
                    if (type.IsInterface || type.IsAbstract || type.IsValueType || type.IsArray
                        || type == typeof(string) || type.ContainsGenericParameters)
                    {
                        throw new InvalidOperationException($"Nothing is bound to {type} and it cannot be built.");
                    }
                    // An unbound concrete class is built on request, a new instance each time.
                    registration = new Registration(type);
                    registrations[type] = registration;
                }
            }
            return registration.Resolve(this);
        }

        internal object Build(Type type)
        {
            typesBeingBuilt = typesBeingBuilt ?? new HashSet<Type>();
            if (!typesBeingBuilt.Add(type))
            {
                throw new InvalidOperationException($"{type} depends on itself through its constructor parameters.");
            }
            try
            {
                // Here the constructor with the most parameters is taken even when some of them
                // cannot be resolved; StyletIoC prefers a constructor marked [Inject], and
                // otherwise takes the one with the most parameters it can resolve. This stub also
                // never fills [Inject] properties, which StyletIoC does.
                ConstructorInfo constructor = type.GetConstructors()
                    .OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault();
                if (constructor == null)
                {
                    throw new InvalidOperationException($"{type} has no public constructor.");
                }
                object[] arguments = constructor.GetParameters().Select(p => Get(p.ParameterType)).ToArray();
                return constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, arguments, null);
            }
            finally
            {
                typesBeingBuilt.Remove(type);
            }
        }

        private sealed class Registration
        {
            private readonly Type serviceType;
            private readonly Type implementationType;
            private readonly bool isAbstractFactory;
            private readonly bool isSingleton;
            private readonly object sync = new object();
            private bool hasInstance;
            private object instance;

            public Registration(BindingBuilder binding)
            {
                serviceType = binding.ServiceType;
                implementationType = binding.ImplementationType;
                isAbstractFactory = binding.IsAbstractFactory;
                isSingleton = binding.IsSingleton || binding.IsAbstractFactory;
            }

            public Registration(Type concreteType)
            {
                serviceType = concreteType;
                implementationType = concreteType;
            }

            public object Resolve(Container container)
            {
                if (!isSingleton)
                {
                    return container.Build(implementationType);
                }
                lock (sync)
                {
                    if (!hasInstance)
                    {
                        instance = isAbstractFactory
                            ? AbstractFactoryProxy.Create(serviceType, container)
                            : container.Build(implementationType);
                        hasInstance = true;
                    }
                    return instance;
                }
            }
        }
    }

    /// <summary>Implements a factory interface: every method returns a new instance of its return type.</summary>
    internal class AbstractFactoryProxy : DispatchProxy
    {
        private Container container;

        internal static object Create(Type factoryInterface, Container container)
        {
            object proxy = DispatchProxy.Create(factoryInterface, typeof(AbstractFactoryProxy));
            ((AbstractFactoryProxy)proxy).container = container;
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // The app's factory methods take no parameters; any arguments are ignored.
            return targetMethod.ReturnType == typeof(void) ? null : container.Get(targetMethod.ReturnType);
        }
    }
}

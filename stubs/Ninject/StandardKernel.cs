// Stand-in for Ninject (not served here): a small constructor-injecting container with the members
// InterApp's DIContainer calls (Bind/To/InSingletonScope/ToConstant, Get, TryGet).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ninject
{
    public class NinjectSettings
    {
        public bool LoadExtensions { get; set; } = true;
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }

    public class BindingSyntax<T>
    {
        private readonly Binding _binding;

        internal BindingSyntax(Binding binding)
        {
            _binding = binding;
        }

        public BindingSyntax<T> To<TImplementation>() where TImplementation : T
        {
            _binding.Implementation = typeof(TImplementation);
            return this;
        }

        public BindingSyntax<T> ToConstant(T value)
        {
            _binding.Instance = value;
            _binding.IsConstant = true;
            return this;
        }

        public BindingSyntax<T> InSingletonScope()
        {
            _binding.IsSingleton = true;
            return this;
        }
    }

    internal class Binding
    {
        public Type Implementation { get; set; }
        public object Instance { get; set; }
        public bool IsConstant { get; set; }
        public bool IsSingleton { get; set; }
    }

    public class StandardKernel
    {
        private readonly Dictionary<Type, List<Binding>> _bindings = new Dictionary<Type, List<Binding>>();
        private readonly object _lock = new object();

        /// <summary>
        /// The settings are ignored in this stub, so LoadExtensions has no effect, unlike Ninject,
        /// which loads extensions by default.
        /// </summary>
        public StandardKernel(NinjectSettings settings = null)
        {
        }

        public BindingSyntax<T> Bind<T>()
        {
            var binding = new Binding { Implementation = typeof(T) };
            lock (_lock)
            {
                if (!_bindings.TryGetValue(typeof(T), out var list))
                {
                    _bindings[typeof(T)] = list = new List<Binding>();
                }
                list.Add(binding);
            }
            return new BindingSyntax<T>(binding);
        }

        /// <summary>
        /// Throws ActivationException when the type can't be resolved.
        /// </summary>
        public T Get<T>()
        {
            return (T)Activate(typeof(T), new Stack<Type>(), true);
        }

        /// <summary>
        /// Returns null when the type can't be resolved.
        /// </summary>
        public object TryGet(Type service)
        {
            try
            {
                return Activate(service, new Stack<Type>(), false);
            }
            catch (ActivationException)
            {
                return null;
            }
        }

        private object Activate(Type service, Stack<Type> path, bool strict)
        {
            List<Binding> list;
            lock (_lock)
            {
                _bindings.TryGetValue(service, out list);
            }
            if (list == null || list.Count == 0)
            {
                // Unbound concrete classes bind to themselves, as a transient.
                if (service.IsClass && !service.IsAbstract && !service.IsGenericTypeDefinition)
                {
                    return Create(service, path);
                }
                throw new ActivationException($"No binding for {service.FullName}");
            }
            if (list.Count > 1)
            {
                throw new ActivationException($"More than one binding for {service.FullName}");
            }
            var binding = list[0];
            if (binding.IsConstant)
            {
                return binding.Instance;
            }
            if (!binding.IsSingleton)
            {
                return Create(binding.Implementation, path);
            }
            lock (binding)
            {
                return binding.Instance ??= Create(binding.Implementation, path);
            }
        }

        private object Create(Type type, Stack<Type> path)
        {
            if (path.Contains(type))
            {
                throw new ActivationException($"Cyclic dependency on {type.FullName}");
            }
            path.Push(type);
            try
            {
                // The constructor with the most parameters that all resolve wins.
                foreach (var constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
                {
                    var parameters = constructor.GetParameters();
                    var arguments = new object[parameters.Length];
                    var resolved = true;
                    for (var i = 0; i < parameters.Length && resolved; i++)
                    {
                        try
                        {
                            arguments[i] = Activate(parameters[i].ParameterType, path, true);
                        }
                        catch (ActivationException) when (parameters[i].HasDefaultValue)
                        {
                            arguments[i] = parameters[i].DefaultValue;
                        }
                        catch (ActivationException)
                        {
                            resolved = false;
                        }
                    }
                    if (resolved)
                    {
                        try
                        {
                            return constructor.Invoke(arguments);
                        }
                        catch (TargetInvocationException e)
                        {
                            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        }
                    }
                }
                throw new ActivationException($"No constructor of {type.FullName} could be satisfied");
            }
            finally
            {
                path.Pop();
            }
        }
    }
}

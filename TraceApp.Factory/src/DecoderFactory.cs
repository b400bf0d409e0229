/*
 * Maps a decoder name and version to a class in its own assembly marked with DecoderTypeAttribute,
 * and has the container resolve that class. The map is built by scanning the assembly on the first
 * call and is cached after that, so later calls only look it up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using InterApp.DI;
using TraceApp.Model.Attributes;

namespace TraceApp.Factory
{
    public class DecoderFactory : IDecoderFactory
    {
        private readonly IContainer _container;
        private Dictionary<Tuple<string, int>, Type> _types;
        private readonly object _lock = new object();

        public DecoderFactory(IContainer container)
        {
            _container = container;
        }

        public IDecoderProvider CreateForType(string type, int version = 1)
        {
            if (_types == null)
            {
                var typesAssembly = GetType().GetTypeInfo().Assembly;
                lock (_lock)
                {
                    // Checked again inside the lock so that two threads that both passed the first
                    // check don't both build the map.
                    if (_types == null)
                    {
                        _types = InitializeTypes(typesAssembly);
                    }
                }
            }

            // Version defaults to 1, so CreateForType("x") finds only a type marked with name "x"
            // and version 1.
            var typeVersion = Tuple.Create(type, version);
            if (_types.ContainsKey(typeVersion))
            {
                var decoderType = _types[typeVersion];
                return _container.Resolve<IDecoderProvider>(decoderType);
            }
            throw new ArgumentException("Decoder type does not exist", nameof(type));
        }

        private Dictionary<Tuple<string, int>, Type> InitializeTypes(Assembly typesAssembly)
        {
            var dict = new Dictionary<Tuple<string, int>, Type>();

            var typesWithAttribute = typesAssembly.DefinedTypes.Where(t => t.IsDefined(typeof(DecoderTypeAttribute)));
            foreach (var type in typesWithAttribute)
            {
                var attribute = type.GetCustomAttribute<DecoderTypeAttribute>(true);
                // If two types carry the same name and version, Add throws and no map is built.
                dict.Add(Tuple.Create(attribute.DecoderName, attribute.Version), Type.GetType(type.AssemblyQualifiedName));
            }

            return dict;
        }
    }
}

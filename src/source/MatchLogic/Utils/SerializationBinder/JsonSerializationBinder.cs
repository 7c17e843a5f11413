/*
 * Resolves the assembly and type names read by Json.NET into Types and caches each result in a
 * concurrent dictionary. The cache key pairs the assembly name with a per-instance suffix and the
 * type name. On a cache miss the suffix is stripped, the assembly is loaded by partial name and
 * the type is looked up. Closed generic names are parsed bracket by bracket, and each type
 * argument is resolved through the same cache. Any failure reaches Json.NET as a
 * JsonSerializationBinderException.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json.Serialization;
using TimeProvider.source;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic.source.MatchLogic.Utils.SerializationBinder
{
    /// <summary>
    /// Simple SerializationBinder for Json.Net library.
    ///
    /// Necessary because the Json.Net library doesn't keep
    /// track of assembly versions when serializing/deserializing.
    /// </summary>
    public class JsonSerializationBinder : System.Runtime.Serialization.SerializationBinder, ISerializationBinder
    {
        /// <summary>
        /// The cache is shared across threads, so BindToType can be called concurrently on one
        /// binder.
        /// </summary>
        private readonly ConcurrentDictionary<StructMultiKey<string, string>, Type> _typeCache;

        /// <summary>
        /// An underscore plus the millisecond part (0 to 999) of the device UTC time, fixed once
        /// per instance. It is appended to assembly names in cache keys and removed again by length
        /// in GetTypeFromTypeNameKey.
        /// </summary>
        private string cacheVersion { get; } = $"_{DateTimeProvider.UtcNowDeviceTime.Millisecond}";

        public JsonSerializationBinder()
        {
            _typeCache = new ConcurrentDictionary<StructMultiKey<string, string>, Type>();
        }

        /// <summary>
        /// Empties the cache, so the next lookup for each name reloads its assembly and type.
        /// </summary>
        public void Clear()
        {
            _typeCache.Clear();
        }

        /// <summary>
        /// Example: with suffix "_42", ("MyAsm", "A.B") becomes ("MyAsm_42", "A.B"). A null
        /// assembly stays null, which later routes the lookup to Type.GetType.
        /// </summary>
        private StructMultiKey<string, string> DecoratedCacheKey(string assemblyName, string typeName)
        {
            return new StructMultiKey<string, string>(assemblyName == null ? null : string.Concat(assemblyName, cacheVersion), typeName);
        }

        private Type GetTypeFromTypeNameKey(StructMultiKey<string, string> typeNameKey)
        {
            // Cuts the suffix off by its length, e.g. "MyAsm_42" minus 3 characters gives "MyAsm";
            // this needs every key to have been built by DecoratedCacheKey.
            var preParsedAssemblyName = typeNameKey.Value1?.Substring(0, typeNameKey.Value1.Length - cacheVersion.Length);
            string typeName = typeNameKey.Value2;

            if (preParsedAssemblyName != null)
            {
                Assembly loadedAssembly = Assembly.LoadWithPartialName(preParsedAssemblyName);
                if (loadedAssembly == null)
                {
                    throw new JsonSerializationException($"Could not load assembly '{preParsedAssemblyName}'.");
                }

                Type type = loadedAssembly.GetType(typeName);
                if (type == null)
                {
                    // A backtick marks a generic name; a closed generic with bracketed arguments
                    // is not found by GetType, so it is parsed here.
                    if (typeName.IndexOf('`') >= 0)
                    {
                        try
                        {
                            type = GetGenericTypeFromTypeName(typeName, loadedAssembly);
                        }
                        catch (Exception ex)
                        {
                            // Any parse or lookup error while building the generic type is wrapped
                            // with the type and assembly named.
                            throw new JsonSerializationException($"Could not find type '{typeName}' in assembly '{loadedAssembly.FullName}'.", ex);
                        }
                    }

                    // Covers both a non-generic name that was not found and a generic parse that
                    // returned null.
                    if (type == null)
                    {
                        throw new JsonSerializationException($"Could not find type '{typeName}' in assembly '{loadedAssembly.FullName}'.");
                    }
                }

                return type;
            }
            else
            {
                // Without an assembly name, Type.GetType searches the calling assembly and core
                // library and returns null when nothing is found, so that null is cached and
                // returned.
                return Type.GetType(typeName);
            }
        }

        /// <summary>
        /// Example: for "Ns.Pair`2[[System.Int32, mscorlib],[System.String, mscorlib]]", the part
        /// before the first '[' is the definition "Ns.Pair`2". Each depth-one bracket pair then
        /// yields one argument name, which is split and resolved through the cache. Null is
        /// returned when there is no '[' or the definition is missing, and the caller then throws.
        /// </summary>
        private Type GetGenericTypeFromTypeName(string typeName, Assembly assembly)
        {
            Type type = null;
            int openAngleBracketIndex = typeName.IndexOf('[');
            if (openAngleBracketIndex >= 0)
            {
                string genericTypeDefinitionName = typeName.Substring(0, openAngleBracketIndex);
                Type genericTypeDefinition = assembly.GetType(genericTypeDefinitionName);
                if (genericTypeDefinition != null)
                {
                    List<Type> typeArguments = new List<Type>();
                    int scope = 0;
                    int typeArgStartIndex = 0;
                    // The scan stops before the last character, the ']' that closes the whole
                    // argument list.
                    int endIndex = typeName.Length - 1;
                    for (int i = openAngleBracketIndex + 1; i < endIndex; i++)
                    {
                        char current = typeName[i];
                        switch (current)
                        {
                            case '[':
                                // Only the '[' that opens an argument at depth zero marks its
                                // start; deeper brackets belong to nested generic arguments.
                                if (scope == 0)
                                {
                                    typeArgStartIndex = i + 1;
                                }

                                scope++;
                                break;
                            case ']':
                                scope--;
                                // Returning to depth zero closes one argument, so the text between
                                // its brackets is one complete assembly-qualified name.
                                if (scope == 0)
                                {
                                    string typeArgAssemblyQualifiedName = typeName.Substring(typeArgStartIndex, i - typeArgStartIndex);
                                    StructMultiKey<string, string> typeNameKey = SplitFullyQualifiedTypeName(typeArgAssemblyQualifiedName);
                                    Type typeArgument = GetTypeByName(typeNameKey);
                                    typeArguments.Add(typeArgument);
                                }

                                break;
                        }
                    }

                    // The arguments are in the order they appear, which must match the
                    // definition's generic parameters.
                    type = genericTypeDefinition.MakeGenericType(typeArguments.ToArray());
                }
            }

            return type;
        }

        private Type GetTypeByName(StructMultiKey<string, string> typeNameKey)
        {
            // GetOrAdd can run the factory more than once for a key when threads race, but only
            // one result is stored. A factory exception propagates and caches nothing, so a
            // failing name is retried on every call.
            return _typeCache.GetOrAdd(typeNameKey, GetTypeFromTypeNameKey);
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            try
            {
                return GetTypeByName(DecoratedCacheKey(assemblyName, typeName));
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as JsonSerializationBinderException with the same
                // message and the original as inner exception.
                throw new JsonSerializationBinderException(ex.Message, ex);
            }
        }

        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            // Writes the full assembly name, which BindToType later resolves with a partial-name
            // load.
            assemblyName = serializedType.GetTypeInfo().Assembly.FullName;
            typeName = serializedType.FullName;
        }

        /// <summary>
        /// Example: "System.String, mscorlib" has its top-level comma at 13, giving type
        /// "System.String" and assembly "mscorlib" after trimming. Without a top-level comma, the
        /// assembly is null.
        /// </summary>
        private StructMultiKey<string, string> SplitFullyQualifiedTypeName(string fullyQualifiedTypeName)
        {
            int? assemblyDelimiterIndex = GetAssemblyDelimiterIndex(fullyQualifiedTypeName);

            string typeName;
            string assemblyName;

            if (assemblyDelimiterIndex != null)
            {
                typeName = Trim(fullyQualifiedTypeName, 0, assemblyDelimiterIndex.GetValueOrDefault());
                assemblyName = Trim(fullyQualifiedTypeName, assemblyDelimiterIndex.GetValueOrDefault() + 1, fullyQualifiedTypeName.Length - assemblyDelimiterIndex.GetValueOrDefault() - 1);
            }
            else
            {
                typeName = fullyQualifiedTypeName;
                assemblyName = null;
            }

            return DecoratedCacheKey(assemblyName, typeName);
        }

        private static int? GetAssemblyDelimiterIndex(string fullyQualifiedTypeName)
        {
            // we need to get the first comma following all surrounded in brackets because of generic types
            // e.g. System.Collections.Generic.Dictionary`2[[System.String, mscorlib,Version=4.0.0.0,Culture=neutral,PublicKeyToken=b77a5c561934e089],[System.String, mscorlib,Version=4.0.0.0,Culture=neutral,PublicKeyToken=b77a5c561934e089]], mscorlib,Version=4.0.0.0,Culture=neutral,PublicKeyToken=b77a5c561934e089
            int scope = 0;
            // For a plain name such as "System.String", no comma is found and null is returned.
            for (int i = 0; i < fullyQualifiedTypeName.Length; i++)
            {
                char current = fullyQualifiedTypeName[i];
                switch (current)
                {
                    case '[':
                        scope++;
                        break;
                    case ']':
                        scope--;
                        break;
                    case ',':
                        if (scope == 0)
                        {
                            return i;
                        }
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the span [start, start + length - 1] and trims whitespace from both ends. It
        /// throws when the span falls outside the string. A zero length or an all-whitespace span
        /// yields an empty string.
        /// </summary>
        private static string Trim(string s, int start, int length)
        {
            if (s == null)
            {
                throw new ArgumentNullException();
            }
            if (start < 0)
            {
                throw new ArgumentOutOfRangeException("start");
            }
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("length");
            }

            int end = start + length - 1;
            if (end >= s.Length)
            {
                throw new ArgumentOutOfRangeException("length");
            }

            while (start < end && char.IsWhiteSpace(s[start]))
            {
                start++;
            }
            while (end >= start && char.IsWhiteSpace(s[end]))
            {
                end--;
            }

            return s.Substring(start, end - start + 1);
        }
    }

    /// <summary>
    /// Pairs two values into one cache key, with equality decided by object.Equals on each
    /// component, so null components compare equal to null.
    /// </summary>
    internal readonly struct StructMultiKey<T1, T2> : IEquatable<StructMultiKey<T1, T2>>
    {
        public readonly T1 Value1;
        public readonly T2 Value2;

        public StructMultiKey(T1 v1, T2 v2)
        {
            Value1 = v1;
            Value2 = v2;
        }

        public override int GetHashCode()
        {
            // A null component contributes 0. XOR gives (a, b) and (b, a) the same hash, but
            // Equals still tells them apart.
            return (Value1?.GetHashCode() ?? 0) ^ (Value2?.GetHashCode() ?? 0);
        }

        public override bool Equals(object obj)
        {
            return obj is StructMultiKey<T1, T2> key && Equals(key);
        }

        public bool Equals(StructMultiKey<T1, T2> other)
        {
            // Static object.Equals treats two nulls as equal and does not throw on a null first
            // argument.
            return Equals(Value1, other.Value1) &&
                   Equals(Value2, other.Value2);
        }
    }
}

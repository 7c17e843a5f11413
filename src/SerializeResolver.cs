/*
 * Shrinks JSON output through a custom contract resolver. The resolver never writes
 * updatedEntities on ActionModification. For properties that ignore default values, it also skips
 * empty strings and empty collections, combining this with any skip rule already present. Shared
 * settings objects wire in one resolver instance; settings and replayAuto are configured
 * identically, while basic sets only type name handling. A binder exception type derived from
 * JsonSerializationException is also defined.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Reflection;

namespace MatchLogic
{

    public class JsonSerializationBinderException : JsonSerializationException
    {
        public JsonSerializationBinderException() { }
        public JsonSerializationBinderException(string message) : base(message) { }
        public JsonSerializationBinderException(string message, Exception innerException) : base(message, innerException) { }
        public JsonSerializationBinderException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    public class SerializeResolver : DefaultContractResolver
    {
        private const string UpdatedEntities = "updatedEntities";

        //This method determines what fields should be ignored from a matchAction being serialized
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            // Matched by declaring type and JSON name, so a same-named property on another type is
            // unaffected; only writing is suppressed, so reading that property is untouched.
            if (property.DeclaringType == typeof(ActionModification) && property.PropertyName == UpdatedEntities)
            {
                property.ShouldSerialize = (instance) => { return false; };

                return property;
            }

            // A property with no own setting is treated as Ignore through GetValueOrDefault, and
            // the bit test also accepts IgnoreAndPopulate.
            if ((property.DefaultValueHandling.GetValueOrDefault(DefaultValueHandling.Ignore) & DefaultValueHandling.Ignore) != 0)
            {
                // default(string) is null, so this branch covers string properties whose declared
                // default is null.
                if (typeof(string).IsAssignableFrom(property.PropertyType) && (property.DefaultValue == null || property.DefaultValue.Equals(default(string))))
                {
                    Predicate<object> newShouldSerialize = obj =>
                    {
                        // A null value is not a string and passes here, leaving it to
                        // NullValueHandling; an empty string fails and is skipped.
                        return !(property.ValueProvider.GetValue(obj) is string val) || val.Length > 0;
                    };

                    Predicate<object> oldShouldSerialize = property.ShouldSerialize;
                    // Any earlier predicate is kept, so a property is written only when both
                    // predicates allow it.
                    property.ShouldSerialize = oldShouldSerialize != null
                        ? o => oldShouldSerialize(o) && newShouldSerialize(o)
                        : newShouldSerialize;
                }
                else if (typeof(IEnumerable).IsAssignableFrom(property.PropertyType))
                {
                    Predicate<object> newShouldSerialize = obj =>
                    {
                        // Only ICollection values are length-checked: an empty list is skipped,
                        // while null or a non-collection enumerable passes.
                        return !(property.ValueProvider.GetValue(obj) is ICollection val) || val.Count > 0;
                    };

                    Predicate<object> oldShouldSerialize = property.ShouldSerialize;
                    property.ShouldSerialize = oldShouldSerialize != null
                        ? o => oldShouldSerialize(o) && newShouldSerialize(o)
                        : newShouldSerialize;
                }
            }

            return property;
        }

        /// <summary>
        /// One resolver shared by the settings below, so the contracts it builds are reused across
        /// them.
        /// </summary>
        public static SerializeResolver instance = new SerializeResolver();
        /// <summary>
        /// TypeNameHandling.Auto writes a type name only when the runtime type differs from the
        /// declared one, letting subclass values round-trip through base-typed fields.
        /// </summary>
        public static JsonSerializerSettings settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ContractResolver = instance,
            NullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Ignore
        };

        public static JsonSerializerSettings replayAuto = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ContractResolver = instance,
            NullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Ignore
        };

        /// <summary>
        /// With no resolver or null and default handling set, this writes empty strings, empty
        /// collections and updatedEntities that the other settings drop.
        /// </summary>
        public static JsonSerializerSettings basic = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
        };
    }
}

/*
 * Customizes Json.NET contract creation for deserialization and exposes shared static settings
 * built on one resolver instance. Contracts are cached per type. Property contracts get defaults
 * and enum-aware converters, and primitive and dictionary contracts receive enum converters when
 * none is set. Static fields initialize in textual order, so replayAll can reuse the binder of
 * settings, while the converter fields are read only later, when contracts are built. Dispose
 * clears the cache and binder and nulls every static field, which this class does not recreate.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MatchLogic.source.MatchLogic.Utils.SerializationBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MatchLogic;

public class DeserializeResolver : DefaultContractResolver
{
    private readonly ConcurrentDictionary<Type, JsonContract> _contractCache = new();

    private const string UpdatedEntities = nameof(ActionModification.updatedEntities);

    public static void Dispose()
    {
        // The cache is cleared before the instance reference is dropped. The binder is cleared
        // only when it is a JsonSerializationBinder.
        instance!._contractCache.Clear();
        (settings!.SerializationBinder as JsonSerializationBinder)?.Clear();

        instance = null;
        settings = null;
        replayAll = null;
        genericEnumConverter = null;
        dictionaryWithEnumKeyConverter = null;
    }

    public override JsonContract ResolveContract(Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        // Under concurrency, GetOrAdd may run CreateContract more than once for a type, but only
        // one result is stored and returned to all callers.
        return _contractCache.GetOrAdd(type, CreateContract);
    }

    protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
    {
        var properties = base.CreateProperties(type, memberSerialization);
        foreach (var property in properties)
        {
            // string implements IEnumerable, so string properties also take this branch and end up
            // in the final else.
            if (typeof(IEnumerable).IsAssignableFrom(property.PropertyType))
            {
                if (typeof(IDictionary).IsAssignableFrom(property.PropertyType) &&
                    property.PropertyType.GetGenericArguments()[0].IsEnum)
                {
                    if (property.Converter == null)
                    {
                        property.Converter = dictionaryWithEnumKeyConverter;
                    }

                    if (property.DefaultValue == null)
                    {
                        property.DefaultValueHandling = DefaultValueHandling.Ignore;
                    }
                }
                else if (property.DeclaringType == typeof(ActionModification) && property.PropertyName == UpdatedEntities)
                {
                    // we must construct this object and don't want to deserialize the field
                    property.ShouldDeserialize = instance0 => false;
                    property.DefaultValueHandling = DefaultValueHandling.Ignore;
                }
                else
                {
                    if (property.DefaultValue == null)
                    {
                        if (typeof(string).IsAssignableFrom(property.PropertyType))
                        {
                            // With Populate, a string property missing from the JSON is set to an
                            // empty string instead of being left null.
                            property.DefaultValue = string.Empty;
                            property.DefaultValueHandling = DefaultValueHandling.Populate;
                        }
                        else
                        {
                            property.DefaultValueHandling = DefaultValueHandling.Ignore;
                        }
                    }
                }
            }
            else if (property.PropertyType.IsEnum)
            {
                // Only converters of this type receive the property's default value; other enum
                // converters are left as they are.
                if (property.Converter is EnumConverterWithDefaultValueFallback converter)
                {
                    converter.SetDefaultValue(property.DefaultValue);
                }
            }
        }

        return properties;
    }

    protected override JsonPrimitiveContract CreatePrimitiveContract(Type objectType)
    {
        var primitiveContract = base.CreatePrimitiveContract(objectType);
        // Unwrapping Nullable lets a nullable enum get the same converter as the plain enum type.
        var underlyingType = Nullable.GetUnderlyingType(primitiveContract.UnderlyingType) ?? primitiveContract.UnderlyingType;
        if (underlyingType.IsEnum && primitiveContract.Converter == null)
        {
            primitiveContract.Converter = genericEnumConverter;
        }

        return primitiveContract;
    }

    protected override JsonDictionaryContract CreateDictionaryContract(Type objectType)
    {
        var dictionaryContract = base.CreateDictionaryContract(objectType);
        var underlyingType = Nullable.GetUnderlyingType(dictionaryContract.UnderlyingType) ?? dictionaryContract.UnderlyingType;
        // The first generic argument is the key type. Only enum-keyed dictionaries without their
        // own converter get the shared one.
        if (underlyingType.GetGenericArguments()[0].IsEnum && dictionaryContract.Converter == null)
        {
            dictionaryContract.Converter = dictionaryWithEnumKeyConverter;
        }

        return dictionaryContract;
    }

    public static DeserializeResolver instance = new DeserializeResolver();

    public static JsonSerializerSettings settings = new JsonSerializerSettings
    {
        TypeNameHandling = TypeNameHandling.Auto,
        ContractResolver = instance!,
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate,
        SerializationBinder = new JsonSerializationBinder(),
        Error = (_, args) =>
        {
            // An error is marked handled only when it was raised at the object where it originated
            // and its InnerExceptionsAndSelf sequence includes a JsonSerializationBinderException.
            // Json.NET then skips that value and continues, while every other error still
            // propagates.
            if (args.CurrentObject == args.ErrorContext.OriginalObject
                          && args.ErrorContext.Error.InnerExceptionsAndSelf().OfType<JsonSerializationBinderException>()
                                .Any())
            {
                args.ErrorContext.Handled = true;
            }
        }
    };

    /// <summary>
    /// Writes type names for every object, not only where the declared type differs. It shares the
    /// binder of settings, which must therefore be initialized first, and has no Error handler, so
    /// binder failures propagate.
    /// </summary>
    public static JsonSerializerSettings replayAll = new JsonSerializerSettings
    {
        TypeNameHandling = TypeNameHandling.All,
        ContractResolver = instance!,
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate,
        SerializationBinder = settings!.SerializationBinder,
    };

    private static EnumConverterWithGenericFallback? genericEnumConverter = new EnumConverterWithGenericFallback();
    private static DictionaryWithEnumKeyConverter? dictionaryWithEnumKeyConverter = new DictionaryWithEnumKeyConverter();
}

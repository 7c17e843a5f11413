using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Collections;

namespace MatchLogic
{
    /// <summary>
    /// Reads dictionaries keyed by an enum and drops entries whose key is not a defined member.
    /// Reading only; writing throws.
    /// </summary>
    public class DictionaryWithEnumKeyConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Only the first generic argument is checked, so a type that is not generic cannot be
            // handled here.
            return typeof(IDictionary).IsAssignableFrom(objectType) && objectType.GetGenericArguments()[0].IsEnum;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            var dictionaryTypes = objectType.GetGenericArguments();
            var enumKeyType = dictionaryTypes[0];
            var valueType = dictionaryTypes[1];
            // Needs a public parameterless constructor on the dictionary type.
            var dictionary = (IDictionary)Activator.CreateInstance(objectType);

            foreach (var item in jsonObject)
            {
                var key = GetKey(item.Key, enumKeyType);

                // If key is unsupported (inexistent in enum type), it is discarded. That means any value deserializations (and their logged errors) as well.
                if (key != null)
                {
                    var value = item.Value.ToObject(valueType, serializer);
                    // IDictionary.Add throws on a duplicate key, for example when "1" and the name
                    // of member 1 both appear.
                    dictionary.Add(key, value);
                }
            }

            return dictionary;
        }

        private object GetKey(string key, Type objectType)
        {
            // Numeric keys are checked by value, for example "2" parses when a member has value 2,
            // and other keys are checked by exact, case-sensitive name.
            if (int.TryParse(key, out var intKey))
            {
                if (Enum.IsDefined(objectType, intKey))
                {
                    return Enum.Parse(objectType, key);
                }
            }
            else
            {
                if (Enum.IsDefined(objectType, key))
                {
                    return Enum.Parse(objectType, key);
                }
            }

            // Null means the entry is skipped by ReadJson.
            return null;
        }
    }

    /// <summary>
    /// Falls back to a value set beforehand through SetDefaultValue, but only if that value is
    /// defined in the enum being read; otherwise it returns null.
    /// </summary>
    public class EnumConverterWithDefaultValueFallback : EnumConverterWithFallback
    {
        private object defaultValue;

        protected override object FallbackEnum(Type objectType, object existingValue)
        {
            if (this.defaultValue != null)
            {
                if (Enum.IsDefined(objectType, this.defaultValue))
                {
                    return this.defaultValue;
                }
            }

            return null;
        }

        public void SetDefaultValue(object defaultToSet)
        {
            defaultValue = defaultToSet;
        }
    }

    /// <summary>
    /// Designed to prevent errors when converting serialized enums to correct values if invalid values are provided.
    /// Note that this must already be initialized at its max length.
    /// It will fallback to "None" or "NONE" if those are value items, otherwise to 0 if possible.
    /// Note that the default status of (Value is None) is irrelevant since all are parsed as int.
    /// </summary>
    public class EnumConverterWithGenericFallback : EnumConverterWithFallback
    {
        protected override object FallbackEnum(Type objectType, object existingValue)
        {
            // Order matters: the exact name None wins over NONE, which wins over any member whose
            // value is 0.
            if (Enum.IsDefined(objectType, None))
            {
                return Enum.Parse(objectType, None);
            }
            if (Enum.IsDefined(objectType, NONE))
            {
                return Enum.Parse(objectType, NONE);
            }
            if (Enum.IsDefined(objectType, 0))
            {
                foreach (Object possibleValue in Enum.GetValues(objectType))
                {
                    // The cast to int assumes an int-based enum; another underlying type would
                    // make the cast throw.
                    if ((int)possibleValue == 0)
                    {
                        return possibleValue;
                    }
                }
            }

            // None of the possible fallbacks are valid
            return null;
        }
    }

    /// <summary>
    /// Keeps the value the target held before reading, for example a field initializer, when it is
    /// defined; otherwise null.
    /// </summary>
    public class EnumConverterWithInitializedValueFallback : EnumConverterWithFallback
    {
        protected override object FallbackEnum(Type objectType, object existingValue)
        {
            // Enum.IsDefined throws on a null existingValue.
            if (Enum.IsDefined(objectType, existingValue))
            {
                return existingValue;
            }

            // None of the possible fallbacks are valid
            return null;
        }
    }

    /// <summary>
    /// Designed to prevent errors when converting serialized enums to correct values if invalid values are provided.
    /// Note that this must already be initialized at its max length.
    /// It will fallback to -1 if that is a valid enum value.
    /// Note that the default status of (Value is -1) is irrelevant since all are parsed as int.
    /// </summary>
    public class EnumConverterWithNegativeFallback : EnumConverterWithFallback
    {
        protected override object FallbackEnum(Type objectType, object existingValue)
        {
            // Enum.IsDefined with an int throws if the enum's underlying type is not int.
            if (Enum.IsDefined(objectType, -1))
            {
                foreach (Object possibleValue in Enum.GetValues(objectType))
                {
                    if ((int)possibleValue == -1)
                    {
                        return possibleValue;
                    }
                }
            }

            // None of the possible fallbacks are valid
            return null;
        }
    }

    /// <summary>
    /// Designed to prevent errors when converting serialized enums to correct values if invalid values are provided.
    /// Note that this must already be initialized at its max length.
    /// It will fallback to "None", "NONE" or "none" if any of those values are valid enum values, but not use 0.
    /// Note that the default status of (Value is None) is irrelevant since all are parsed as int.
    /// </summary>
    public class EnumConverterWithNoneFallback : EnumConverterWithFallback
    {
        protected override object FallbackEnum(Type objectType, object existingValue)
        {
            if (Enum.IsDefined(objectType, None))
            {
                return Enum.Parse(objectType, None);
            }
            if (Enum.IsDefined(objectType, NONE))
            {
                return Enum.Parse(objectType, NONE);
            }
            // All three spellings are tried because IsDefined matches names case-sensitively.
            if (Enum.IsDefined(objectType, none))
            {
                return Enum.Parse(objectType, none);
            }

            // None of the possible fallbacks are valid
            return null;
        }
    }

    /// <summary>
    /// Designed to prevent errors when converting serialized enums to correct values if invalid values are provided.
    /// Note that this must already be initialized at its max length.
    /// It will fallback to 0 if that is a valid enum value.
    /// Note that the default status of (Value is 0) is irrelevant since all are parsed as int.
    /// </summary>
    public class EnumConverterWithZeroFallback : EnumConverterWithFallback
    {
        protected override object FallbackEnum(Type objectType, object existingValue)
        {
            if (Enum.IsDefined(objectType, 0))
            {
                foreach (Object possibleValue in Enum.GetValues(objectType))
                {
                    if ((int)possibleValue == 0)
                    {
                        return possibleValue;
                    }
                }
            }

            // None of the possible fallbacks are valid
            return null;
        }
    }
}

/*
 * Reads enum values through the base StringEnumConverter, but a string name or integer that the
 * enum does not define is replaced by the result of an overridable fallback hook.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace MatchLogic
{
    public class EnumConverterWithFallback : StringEnumConverter
    {
        protected const string None = nameof(None);
        protected const string NONE = nameof(NONE);
        protected const string none = nameof(none);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Unwraps Nullable<T>, so a property of type Color? is checked against Color.
            var enumType = Nullable.GetUnderlyingType(objectType) ?? objectType;
            // Enum.IsDefined matches names case-sensitively, so "red" falls back when only "Red"
            // exists.
            if (reader.TokenType == JsonToken.String && !Enum.IsDefined(enumType, reader.Value.ToString()))
            {
                return this.FallbackEnum(enumType, existingValue);
            }
            else if (reader.TokenType == JsonToken.Integer && !Enum.IsDefined(enumType, Convert.ToInt32(reader.Value)))
            {
                return this.FallbackEnum(enumType, existingValue);
            }

            return base.ReadJson(reader, objectType, existingValue, serializer);
        }

        /// <summary>
        /// Receives the unwrapped enum type; subclasses return a substitute value.
        /// </summary>
        protected virtual object FallbackEnum(Type objectType, object existingValue)
        {
            return null;
        }
    }
}

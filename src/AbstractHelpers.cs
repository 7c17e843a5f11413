/*
 * Holds the shared reflection settings and rule tables used both when objects become blobs and
 * when blobs are turned back into objects. GetObjectsFields decides which members take part, keyed
 * by name. The skip list removes names everywhere, and the substitution tables let ConvertToObject
 * map a stored value onto a field whose type or name has changed. The static constructor fills the
 * skip lists once, before first use.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MatchLogic
{
    public static class AbstractHelpers
    {
        /// <summary>
        /// DeclaredOnly returns members of one type only, so GetObjectsFields queries each base
        /// type itself; NonPublic includes private fields, which a query on a derived type never
        /// returns.
        /// </summary>
        public static BindingFlags ActiveBindingFlags =
            BindingFlags.Public |
            BindingFlags.NonPublic |
            BindingFlags.Instance |
            BindingFlags.DeclaredOnly;

        
        /// <summary>
        /// Keyed by the field type a value must become; consulted when assigning a stored value
        /// throws ArgumentException.
        /// </summary>
        public static Dictionary<Type, IFieldSubstitutionRule>
            fieldSubstitutionRules = new Dictionary<Type, IFieldSubstitutionRule>();

        /// <summary>
        /// Keyed first by the class's full type name, then by the old field name.
        /// </summary>
        public static Dictionary<string, Dictionary<string, IFieldSubstitutionRule>>
            classFieldNameSubstitutionRules =
                new Dictionary<string, Dictionary<string, IFieldSubstitutionRule>>();

        /// <summary>
        /// Exact, case-sensitive names ignored in every class, for both fields and properties, when
        /// building and when rebuilding. Repeated entries change nothing, since only Contains is
        /// used.
        /// </summary>
        public static List<string> fieldsToSkip = new List<string>();
        
        public static List<string> metaDataToSkip = new List<string>();

        static AbstractHelpers()
        {
            //Control Substitutions here
            CardAddressFieldSubstitutionRule CAFSR = new CardAddressFieldSubstitutionRule();
            CardAddressListFieldSubstitutionRule CALFSR = new CardAddressListFieldSubstitutionRule();
            CardAddressReadOnlyCollectionFieldSubstitutionRule CROFSR = new CardAddressReadOnlyCollectionFieldSubstitutionRule();
            //Control fields to skip here
            metaDataToSkip.Add("PlayerMatchTime");
            
            fieldsToSkip.Add("notes");
            fieldsToSkip.Add("debugGameActionIds");
            fieldsToSkip.Add("visualTargets");
            fieldsToSkip.Add("battleFlagCounts");
            fieldsToSkip.Add("overrideVisuals");
            fieldsToSkip.Add("editorSettings");
            fieldsToSkip.Add("currentTurnStartTime");
            fieldsToSkip.Add("lastCheckedState");
            fieldsToSkip.Add("PlayerMatchTime");
            fieldsToSkip.Add("effectID");
            fieldsToSkip.Add("EffectId");
            fieldsToSkip.Add("locID");
            fieldsToSkip.Add("forcePositive");
            fieldsToSkip.Add("forceNegative");
            fieldsToSkip.Add("hideVisualsFromClient");
            fieldsToSkip.Add("overrideVisuals");
            fieldsToSkip.Add("visualConditions");
            fieldsToSkip.Add("visualTargets");
            fieldsToSkip.Add("battleFlagCounts");
            fieldsToSkip.Add("blockedToolEffectIDs");
        }

        /// <summary>
        /// True when the types are equal or baseType is object: (int, object) gives true, (int,
        /// long) gives false.
        /// </summary>
        public static bool TypeCheker(Type abstrtactType,
            Type baseType)
        {
            bool pass = abstrtactType == baseType;
            if (!pass)
            {
                if (baseType ==
                    typeof(object))
                {
                    pass = true;
                }
            }

            return pass;
        }

        /// <summary>
        /// Lists only fields and auto-properties marked JsonProperty that are not in fieldsToSkip.
        /// Properties map to their compiler backing field, so a property that is not an
        /// auto-property is left out.
        /// </summary>
        public static Dictionary<string, FieldInfo> GetObjectsFields(object objectWithFields)
        {
            Type objType = objectWithFields.GetType();
            return GetObjectsFields(objType);
        }

        /// <summary>
        /// Collects members declared on the type, then on each base type up the chain. A property
        /// resolves to its backing field, stored under the property's name. Entries are assigned by
        /// name, so a base-class member with the same name replaces the derived one.
        /// </summary>
        public static Dictionary<string, FieldInfo> GetObjectsFields(Type objectWithFields)
        {
            Dictionary<string, FieldInfo> fieldDict =
                new Dictionary<string, FieldInfo>();
            FieldInfo[] fields = objectWithFields.GetFields(AbstractHelpers.ActiveBindingFlags);
            foreach (FieldInfo field in fields)
            {
                if (AbstractHelpers.fieldsToSkip.Contains(field.Name))
                {
                    continue;
                }

                if (!field.IsDefined(typeof(Newtonsoft.Json.JsonPropertyAttribute),
                        true)
                )
                {
                    continue;
                }

                fieldDict[field.Name] = field;
            }

            PropertyInfo[] properties =
                objectWithFields.GetProperties(AbstractHelpers.ActiveBindingFlags);
            foreach (PropertyInfo property in properties)
            {
                if (AbstractHelpers.fieldsToSkip.Contains(property.Name))
                {
                    continue;
                }

                if (!property.IsDefined(typeof(Newtonsoft.Json.JsonPropertyAttribute),
                        true)
                )
                {
                    continue;
                }

                FieldInfo relevantField =
                    objectWithFields.GetField($"<{property.Name}>k__BackingField",
                        AbstractHelpers.ActiveBindingFlags);
                if (relevantField != null)
                {
                    fieldDict[property.Name] = relevantField;
                }
            }

            Type baseType = objectWithFields.BaseType;
            while (baseType != null)
            {
                FieldInfo[] baseFields = baseType.GetFields(AbstractHelpers.ActiveBindingFlags);
                foreach (FieldInfo field in baseFields)
                {
                    if (fieldsToSkip.Contains(field.Name))
                    {
                        continue;
                    }

                    if (!field.IsDefined(typeof(Newtonsoft.Json.JsonPropertyAttribute),
                            true)
                    )
                    {
                        continue;
                    }

                    fieldDict[field.Name] = field;
                }

                PropertyInfo[] baseProperties = baseType.GetProperties(AbstractHelpers.ActiveBindingFlags);
                foreach (PropertyInfo property in baseProperties)
                {
                    if (fieldsToSkip.Contains(property.Name))
                    {
                        continue;
                    }

                    if (!property.IsDefined(typeof(Newtonsoft.Json.JsonPropertyAttribute),
                            true)
                    )
                    {
                        continue;
                    }

                    FieldInfo relevantField =
                        baseType.GetField($"<{property.Name}>k__BackingField",
                            AbstractHelpers.ActiveBindingFlags);
                    if (relevantField != null)
                    {
                        fieldDict[property.Name] = relevantField;
                    }
                }

                baseType = baseType.BaseType;
            }

            return fieldDict;
        }

        /// <summary>
        /// Without a rule for newFieldType, the stored value is discarded and a default instance,
        /// built with a public or private parameterless constructor, takes its place.
        /// </summary>
        public static object SubstituteChangedField(object baseField,
            Type newFieldType
        )
        {
            if (fieldSubstitutionRules.ContainsKey(newFieldType))
            {
                IFieldSubstitutionRule rule = fieldSubstitutionRules[newFieldType];
                return rule.FieldSubstitute(baseField);
            }

            //Otherwise create that field using the default constructor.
            return (Activator.CreateInstance(newFieldType,
                true));
        }

        /// <summary>
        /// Returns true only when both the class name and the old field name have a rule; newField
        /// is then that rule's conversion of oldField, and otherwise null.
        /// </summary>
        public static bool SubstituteChangedClassFieldName(string className,
            string oldFieldName,
            object oldField,
            out object newField
        )
        {
            if (classFieldNameSubstitutionRules.ContainsKey(className))
            {
                Dictionary<string, IFieldSubstitutionRule> fieldNameRules =
                    classFieldNameSubstitutionRules[className];
                if (fieldNameRules.ContainsKey(oldFieldName))
                {
                    newField = fieldNameRules[oldFieldName]
                        .FieldSubstitute(oldField);
                    return true;
                }
            }

            newField = null;
            return false;
        }
    }
}

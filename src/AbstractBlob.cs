/*
 * Rebuilds live objects from a tree of AbstractBlob nodes and can print that tree as JSON. Each
 * node holds a type, a field name, a null flag, a raw value and ordered child blobs.
 * ConvertToObject is the entry point and recurses through data_Fields. It handles null markers,
 * strings, a few generic shapes, collections, enums and value types, then fills ordinary objects
 * field by field through AbstractHelpers reflection. EffectBlocker and EffectBlockerType blobs
 * whose data holds JSON text go through Json.NET instead, with polymorphic parts cut out as text
 * and rebuilt from their $type names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MatchLogic
{
    [System.Serializable]
    public class AbstractBlob
    {
        /// <summary>
        /// Marks a field whose value was null; ConvertToObject returns null for such a blob before
        /// looking at anything else.
        /// </summary>
        [JsonProperty] public bool data_Null;
        /// <summary>
        /// For a null field this is the field's declared type; otherwise it is the runtime type of
        /// the value, and ConvertToObject branches mostly on it.
        /// </summary>
        [JsonProperty] public Type data_Type;        //This is the C# type for the Blob.
        [JsonProperty] public string data_Name;      //This is the name of the field in the class.
        /// <summary>
        /// ConvertToBlob fills this only for strings, enums (as their number) and other value
        /// types, and leaves it null for class objects; ConvertToObject uses that null to choose
        /// field-by-field rebuilding.
        /// </summary>
        [JsonProperty] public object data;           //This is the raw data retrieved ( or constructed through default constructors ).   
        /// <summary>
        /// Ordered children: collection elements, key then value for dictionaries, tuple items,
        /// then the object's JsonProperty fields. A null entry stands for a null element.
        /// </summary>
        [JsonProperty]
        public List<AbstractBlob> data_Fields =
            new List<AbstractBlob>(); //This is a list of other blobs that were discovered in the class.


        /// <summary>
        /// Used by Json.NET; the placeholder name stays only when the JSON carries no data_Name.
        /// </summary>
        [JsonConstructor]
        public AbstractBlob()
        {
            data_Name = "Json_Constructed";
        }

        public AbstractBlob(Type data_Type,
            string data_Name)
        {
            this.data_Type = data_Type;
            this.data_Name = data_Name;
        }


        /// <summary>
        /// Serializes this blob and every nested child with the settings in
        /// SerializeResolver.replayAuto.
        /// </summary>
        public string PrintJson()
        {
            return JsonConvert.SerializeObject(this, SerializeResolver.replayAuto);
        }

        /// <summary>
        /// Converts each blob and writes it at the same index, so objectList must already be at
        /// least blobList.Count long; a null blob leaves null at its index.
        /// </summary>
        public void ConvertArrayObjects(List<AbstractBlob> blobList,
            Array objectList)
        {
            for (int i = 0; i < blobList.Count; i++)
            {
                if (blobList[i] == null)
                {
                    objectList.SetValue(null, i); //Add a blank entry to maintain proper order.
                    continue;
                }

                object converted = blobList[i]
                    .ConvertToObject();
                objectList.SetValue(converted,
                    i);
            }
        }

        /// <summary>
        /// Appends converted blobs in order to an existing list, so any items already in it stay in
        /// front.
        /// </summary>
        public void ConvertListObjects(List<AbstractBlob> blobList,
            IList objectList)
        {
            foreach (AbstractBlob blob in blobList)
            {
                if (blob == null)
                {
                    objectList.Add(null); //Add a blank entry to maintain proper order.
                    continue;
                }

                object converted = blob.ConvertToObject();
                objectList.Add(converted);
            }
        }

        /// <summary>
        /// Reads blobDict as key, value, key, value: for [a, 1, b, 2] the loop runs at i = 0 and i
        /// = 2, adding a→1 and b→2. A null value blob adds a null value, while keys are converted
        /// without a null check.
        /// </summary>
        public void ConvertDictObjects(List<AbstractBlob> blobDict,
            IDictionary objectDict)
        {
            for (int i = 0;
                i < blobDict.Count;
                i += 2)
            {
                object convertedKey = blobDict[i]
                    .ConvertToObject();
                if (blobDict[i + 1] == null)
                {
                    objectDict.Add(convertedKey,
                        null); //Add a blank entry to maintain proper order.
                    continue;
                }

                object convertedValue = blobDict[i + 1]
                    .ConvertToObject();
                objectDict.Add(convertedKey,
                    convertedValue);
            }
        }

        /// <summary>
        /// Removes one property from JSON text by string replacement, so the rest of the text keeps
        /// its exact form. The parsed tree is walked along the dotted path only to get the node's
        /// own text, and the first occurrence of the last name in the raw text fixes the
        /// indentation. Example: for "a": 1, on a line indented two spaces, the searched text is a
        /// newline, two spaces, "a": 1 and the comma.
        /// </summary>
        private static string RemoveNode(string parentJson,
            string propertyPathToRemove
        )
        {
            try
            {
                JToken jsonObject = JToken.Parse(parentJson);
                string lastPropertyOnPath = propertyPathToRemove;
                string[] objPropsOnPath = propertyPathToRemove.Split(".");
                JToken nodeToRemove = jsonObject;
                foreach (string objProperty in objPropsOnPath)
                {
                    nodeToRemove = nodeToRemove[objProperty];
                    lastPropertyOnPath = objProperty;
                }

                string stringifiedNodeToRemove = nodeToRemove.ToString();
                // IndexOf finds the name just after its opening quote, so minus one stops before
                // the quote; LastIndexOf below then keeps the newline plus the leading spaces of
                // that line.
                string parentPreProperty = parentJson.Substring(0,
                    parentJson.IndexOf(lastPropertyOnPath) - 1);
                // Extract the indentation of the line where the property is defined
                string atNodeIndentation = parentPreProperty.Substring(parentPreProperty.LastIndexOf("\n"));
                // JToken.ToString indents nested lines from column zero, so replacing every
                // newline with this line's prefix shifts them to their depth in parentJson.
                // Because of the trailing comma, only a property followed by another one can
                // match.
                string guessedOpeningInParentJson = $"\n\"{lastPropertyOnPath}\": {stringifiedNodeToRemove},".Replace("\n", atNodeIndentation);

                // Remove the chosen element from the object to deserialize
                return parentJson.Replace(guessedOpeningInParentJson,
                    "");
            }
            catch (Exception)
            {
                // Any failure, such as a path step that does not exist, returns the input
                // unchanged; text that simply does not match also comes back unchanged from
                // Replace.
                return parentJson;
            }
        }

        /// <summary>
        /// Plain Json.NET deserialization with the DeserializeResolver.replayAll settings.
        /// </summary>
        private EffectBlockerType ConvertToEffectBlockerType(string effectBlockerTypeJson)
        {
            return JsonConvert.DeserializeObject<EffectBlockerType>(effectBlockerTypeJson,
                DeserializeResolver.replayAll);
        }

        /// <summary>
        /// Deserializes an EffectBlocker in stages. The polymorphic statusEffect is cut out of the
        /// text and the rest is deserialized. The statusEffect is then rebuilt as BlockCardActions,
        /// whose groupFilters and affectConditions lists are likewise cut out and rebuilt element
        /// by element from each element's $type. Only BlockCardActions is accepted as the status
        /// effect.
        /// </summary>
        private EffectBlocker ConvertToEffectBlocker(string EffectBlockerJson)
        {
            JToken effectBlockerJsonJToken = JToken.Parse(EffectBlockerJson);
            // These tokens come from the first parse, so they still hold the parts that RemoveNode
            // cuts out of the text below.
            JToken blockerEffect = effectBlockerJsonJToken["BlockerEffect"]["statusEffect"];
            string blockCardActionsString = blockerEffect["$type"].ToString();
            // Process the BlockerEffect
            EffectBlocker effectBlocker =
                JsonConvert.DeserializeObject<EffectBlocker>(RemoveNode(EffectBlockerJson,
                    "BlockerEffect.statusEffect"),
                    DeserializeResolver.replayAll);
            // Checked after the EffectBlocker has already been deserialized; any other $type stops
            // the conversion with NotImplementedException.
            if ("MatchLogic.BlockCardActions, MatchLogic" != blockCardActionsString)
            {
                throw new NotImplementedException($"{data_Type.FullName}.BlockerEffect.statusEffect of unknown type {blockCardActionsString}");
            }

            // Process BlockCardActions 
            JToken affectedTargetGroupFilters = blockerEffect["affectedTargets"]["groupFilters"];
            JToken affectConditions = blockerEffect["affectConditions"];
            // The inner call strips affectedTargets.groupFilters, and the outer one strips
            // affectConditions from that result.
            BlockCardActions blockCardActions =
                JsonConvert.DeserializeObject<BlockCardActions>(
                    RemoveNode(RemoveNode(blockerEffect.ToString(),
                        "affectedTargets.groupFilters"),
                        "affectConditions"),
                    DeserializeResolver.replayAll);
            //Part 1 Add the group filters back
            List<EntityFilter> filters = new List<EntityFilter>();
            // When the JSON has no groupFilters, an empty list is attached rather than null.
            if (affectedTargetGroupFilters != null)
            {
                Dictionary<string, Type> deserializeMapper =
                    new Dictionary<string, Type>()
                    {
                        {
                            "MatchLogic.ActionFilter, MatchLogic",
                            typeof(ActionFilter)
                        },
                        {
                            "MatchLogic.AttachedFilter, MatchLogic",
                            typeof(AttachedFilter)
                        },
                        {
                            "MatchLogic.CardFilter, MatchLogic",
                            typeof(CardFilter)
                        },
                        {
                            "MatchLogic.ConditionFilter, MatchLogic",
                            typeof(ConditionFilter)
                        },
                        {
                            "MatchLogic.MetaDataFilter, MatchLogic",
                            typeof(MetaDataFilter)
                        },
                        {
                            "MatchLogic.StatusEffectFilter, MatchLogic",
                            typeof(StatusEffectFilter)
                        }
                    };
                foreach (JToken token in affectedTargetGroupFilters)
                {
                    // A $type missing from the map throws KeyNotFoundException from the dictionary
                    // indexer.
                    filters.Add((EntityFilter)
                            JsonConvert.DeserializeObject(token.ToString(),
                                deserializeMapper[token["$type"].ToString()],
                                DeserializeResolver.replayAll)
                    );
                }
            }

            blockCardActions.affectedTargets.groupFilters = filters; // Attach

            //Part 2 Add the condition filters back
            List<ConditionalVariable> conditionals = new List<ConditionalVariable>();
            // Same pattern as the group filters; an absent affectConditions yields an empty list.
            if (affectConditions != null)
            {
                Dictionary<string, Type> deserializeMapper =
                    new Dictionary<string, Type>()
                    {
                        {
                            "MatchLogic.ActionConditional, MatchLogic",
                            typeof(ActionConditional)
                        },
                        {
                            "MatchLogic.CardConditional, MatchLogic",
                            typeof(CardConditional)
                        },
                        {
                            "MatchLogic.ConditionalBlock, MatchLogic",
                            typeof(ConditionalBlock)
                        },
                        {
                            "MatchLogic.ExistenceConditional, MatchLogic",
                            typeof(ExistenceConditional)
                        },
                        {
                            "MatchLogic.GameConditional, MatchLogic",
                            typeof(GameConditional)
                        },
                        {
                            "MatchLogic.GroupingContainsConditional, MatchLogic",
                            typeof(GroupingContainsConditional)
                        },
                        {
                            "MatchLogic.HasStatusEffect, MatchLogic",
                            typeof(HasStatusEffect)
                        },
                        {
                            "MatchLogic.NumberConditional, MatchLogic",
                            typeof(NumberConditional)
                        },
                        {
                            "MatchLogic.OperationConditional, MatchLogic",
                            typeof(OperationConditional)
                        },
                        {
                            "MatchLogic.StringConditional, MatchLogic",
                            typeof(StringConditional)
                        },
                        {
                            "MatchLogic.SubActionSuccessState, MatchLogic",
                            typeof(SubActionSuccessState)
                        },
                        {
                            "MatchLogic.UserConditional, MatchLogic",
                            typeof(UserConditional)
                        }
                    };
                foreach (JToken token in affectConditions)
                {
                    conditionals.Add((ConditionalVariable)
                            JsonConvert.DeserializeObject(token.ToString(),
                                deserializeMapper[token["$type"].ToString()],
                                DeserializeResolver.replayAll)
                    );
                }
            }

            blockCardActions.affectConditions = conditionals; // Attach

            //Part 3 now attach the BlockCardActions back to the EffectBlocker
            effectBlocker.BlockerEffect.statusEffect = blockCardActions;
            return effectBlocker;
        }

        /// <summary>
        /// Parses JSON with Key and Value properties. Key goes through ConvertToEffectBlockerType,
        /// and each element of the Value array goes through ConvertToEffectBlocker, keeping array
        /// order.
        /// </summary>
        private KeyValuePair<EffectBlockerType, List<EffectBlocker>> ConvertToKVP_EffectBlockerType_List_EffectBlocker(
            string kvp
        )
        {
            JToken jsonFull = JToken.Parse(kvp);
            EffectBlockerType key =
                ConvertToEffectBlockerType(jsonFull["Key"].ToString());
            JToken effectBlockers = jsonFull["Value"];
            List<EffectBlocker> effects = new List<EffectBlocker>();
            foreach (JToken token in effectBlockers)
            {
                effects.Add(
                    ConvertToEffectBlocker(token.ToString()));
            }

            return new KeyValuePair<EffectBlockerType, List<EffectBlocker>>(key, effects);
        }

        /// <summary>
        /// Rebuilds the object this blob describes, recursing into data_Fields. Checks run in a
        /// fixed order: null marker, string, the one hard-coded KeyValuePair type,
        /// ReadOnlyCollection and Tuple shapes. After those comes a parameterless construction,
        /// followed by list, dictionary, enum, value-type, field-by-field and JSON-text handling.
        /// Many exceptions are swallowed and give null.
        /// </summary>
        public object ConvertToObject()
        {
            object newObject = null;
            if (data_Null)
            {
                return newObject;
            }

            // Strings are handled first because string has no parameterless constructor; a new
            // string is built from the characters, and data that is not a string gives null.
            if (data_Type == typeof(string))
            {
                string strData = data as string;

                if (strData != null)
                {
                    try
                    {
                        newObject = Activator.CreateInstance(data_Type,
                            strData.ToCharArray());
                    }
                    catch (Exception)
                    {
                    }
                }

                return newObject;
            }

            // Type.ToString gives the full generic name, so this match is exact; the text of data
            // must parse as JSON with Key and Value properties.
            string typeString = data_Type.ToString();
            if (typeString ==
                "System.Collections.Generic.KeyValuePair`2[MatchLogic.EffectBlockerType,System.Collections.Generic.List`1[MatchLogic.EffectBlocker]]"
            )
            {
                return ConvertToKVP_EffectBlockerType_List_EffectBlocker(data
                    .ToString());
            }

            if (data_Type.IsGenericType)
            {
                Type genericTypeDef = data_Type.GetGenericTypeDefinition();
                // ReadOnlyCollection has no parameterless constructor, so the elements are first
                // gathered into a List of the same element type and passed to its list-wrapping
                // constructor. Any exception leaves null.
                if (genericTypeDef ==
                    typeof(System.Collections.ObjectModel.ReadOnlyCollection<
                        >))
                {
                    try
                    {
                        Type listType = typeof(List<>).MakeGenericType(data_Type.GetGenericArguments()[
                            0]);
                        object list = Activator.CreateInstance(listType);
                        try
                        {
                            ConvertListObjects(data_Fields,
                                (IList)list);
                            newObject = Activator.CreateInstance(data_Type,
                                list);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    catch (Exception)
                    {
                    }

                    return newObject;
                }

                // Tuples have no parameterless constructor, so they are made with Tuple.Create
                // from converted items.
                if (genericTypeDef ==
                    typeof(Tuple<,>))
                {
                    // Only Tuple<string,string> and Tuple<int,int> are written by the builder, so
                    // the type of the first item decides which one to make; a null item, stored
                    // as a null blob, can only be a string.
                    if (data_Fields[0] == null || data_Fields[0]
                            .ConvertToObject() is string)
                    {
                        string item1 = data_Fields[0]
                            ?.ConvertToObject() as string;
                        string item2 = data_Fields[1]
                            ?.ConvertToObject() as string;
                        newObject = Tuple.Create(item1,
                            item2);
                    }
                    else
                    {
                        // Convert.ChangeType accepts whatever numeric type the item holds; for
                        // example, a boxed long 4 becomes int 4.
                        int item1 = (int)Convert.ChangeType(data_Fields[0]
                                .ConvertToObject(),
                            typeof(int));
                        int item2 = (int)Convert.ChangeType(data_Fields[1]
                                .ConvertToObject(),
                            typeof(int));
                        newObject = Tuple.Create(item1,
                            item2);
                    }

                    return newObject;
                }

                // Three-item tuples are rebuilt as int, int and ActionDataStrings, the only
                // three-item shape ConvertToBlob handles; a null third blob gives a null item.
                if (genericTypeDef ==
                    typeof(Tuple<,,>))
                {
                    int item1 = (int)Convert.ChangeType(data_Fields[0]
                            .ConvertToObject(),
                        typeof(int));
                    int item2 = (int)Convert.ChangeType(data_Fields[1]
                            .ConvertToObject(),
                        typeof(int));
                    ActionDataStrings item3 = data_Fields[2]
                        ?.ConvertToObject() as ActionDataStrings;
                    newObject
                        = Tuple.Create(item1,
                            item2,
                            item3);
                    return newObject;
                }
            }

            // Passing true lets a private parameterless constructor be used. Value types always
            // construct here, though their result is replaced below.
            try
            {
                newObject = Activator.CreateInstance(data_Type,
                    true);
            }
            catch (NotSupportedException)
            {
                Console.WriteLine($"{data_Type}- doesn't have a default constructor. Please add one.");
            }
            catch (MissingMethodException)
            {
                // Arrays have no parameterless constructor, so a List typed by the first child's
                // data_Type is made instead and filled below.
                if (data_Type.IsArray)
                {
                    Type genericType = data_Fields[0].data_Type;
                    // Get the Type for the List

                    // Create a List Object
                    newObject =
                        (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(genericType),
                            true);
                }
            }
            catch (Exception)
            {
            }

            // Lists and dictionaries are filled from data_Fields only; the else-if chain means no
            // field-by-field step runs for them.
            if (newObject is IList objList)
            {
                ConvertListObjects(data_Fields,
                    objList);
            }
            else if (newObject is IDictionary objDict)
            {
                ConvertDictObjects(data_Fields,
                    objDict);
            }
            else if (data_Type.IsEnum)
            {
                // Convert.ChangeType turns a stored number of any numeric type into an int, and
                // the int is what gets returned.
                newObject = Convert.ChangeType(data,
                    typeof(int));
            }
            else if (data_Type.IsValueType ||
                     data_Type.IsPrimitive)
            {
                // Replaces the default instance with data converted to data_Type; for example, a
                // boxed long 7 for an int blob becomes int 7.
                newObject = Convert.ChangeType(data,
                    data_Type);
            }
            else if (data == null)
            {
                if (data_Fields == null ||
                    data_Null == true)
                {
                    newObject = null;
                }
                else
                {
                    // Child blobs are matched to fields by name through the same
                    // JsonProperty-based lookup ConvertToBlob used, so the names line up while the
                    // class keeps its fields.
                    Dictionary<string, System.Reflection.FieldInfo> objectFields =
                        AbstractHelpers.GetObjectsFields(newObject);
                    foreach (AbstractBlob field in data_Fields)
                    {
                        // Names listed in fieldsToSkip are ignored even when the blob carries
                        // them.
                        if (AbstractHelpers.fieldsToSkip.Contains(field.data_Name))
                        {
                            continue;
                        }

                        if (objectFields.ContainsKey(field.data_Name))
                        {
                            object convertedField = field.ConvertToObject();

                            //Convert instances of CardEntity.cacheVersion Version 0 to a DateBasedVersion one year before DateTime.MaxValue
                            if (typeString.Contains("CardEntity") &&
                                field.data_Name.Contains("cacheVersion")
                            )
                            {
                                // A missing value, or one that is not a DateBasedVersion, counts
                                // as version 0 and is replaced too.
                                DateBasedVersion dateVersion = convertedField as DateBasedVersion ?? new
                                    DateBasedVersion(0);
                                if (dateVersion.Version == 0)
                                {
                                    DateTime longAgo = DateTime.MaxValue - TimeSpan.FromDays(365);
                                    convertedField = new DateBasedVersion(longAgo.Ticks);
                                }
                            }

                            try
                            {
                                // An ArgumentException means the stored value does not fit the
                                // field's type. SubstituteChangedField then converts it by the
                                // rule for that type, or puts in a default instance.
                                objectFields[field.data_Name]
                                    .SetValue(newObject,
                                        convertedField);
                            }
                            catch (ArgumentException)
                            {
                                object newField = AbstractHelpers.SubstituteChangedField(convertedField,
                                    objectFields[field.data_Name]
                                        .FieldType);
                                objectFields[field.data_Name]
                                    .SetValue(newObject,
                                        newField);
                            }

                            continue;
                        }

                        // Reached when the blob names a field that the object's type does not
                        // have.
                        object startField = field.ConvertToObject(); ;
                        if (AbstractHelpers.SubstituteChangedClassFieldName(newObject.GetType()
                                .ToString(),
                                field.data_Name,
                                startField,
                                out object endField)
                        ) //See if FieldName and ClassName match a rule.
                        {
                            //Now you need to search the set of fields in the object to find the one with the same type hopefully there is 1.
                            foreach (KeyValuePair<string, System.Reflection.FieldInfo> pair in
                                     objectFields)
                            {
                                // Matches on exact runtime type, so a field typed as a base class
                                // or interface is not picked. The first match in the dictionary
                                // wins, and without a match the value is dropped.
                                if (pair.Value.FieldType ==
                                    endField.GetType())
                                {
                                    objectFields[pair.Key]
                                        .SetValue(newObject,
                                            endField);
                                    break; //Prevent assigning the same value twice.
                                }
                            }

                            continue;
                        } //Check if the deserializer has rules that match.

                        // The value is ignored; this message is the only trace of it.
                        Console.WriteLine($"{data_Type} does not contain the field - {field.data_Name}");
                    }
                }
            }
            else
            {
                // Reached for a class-type blob whose data is set, which ConvertToBlob never
                // produces. The text of data is taken as JSON, and only the two types below are
                // supported.
                string dataJson = data.ToString();
                switch (data_Type.FullName)
                {
                    case "MatchLogic.EffectBlockerType":
                        return ConvertToEffectBlockerType(dataJson);
                    case "MatchLogic.EffectBlocker":
                        return ConvertToEffectBlocker(dataJson);
                    default:
                        throw new NotImplementedException($"Object of type {data_Type.FullName} not processed.");
                }
            }

            return newObject;
        }
    }
}

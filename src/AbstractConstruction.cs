/*
 * Turns a live object graph into a tree of AbstractBlob nodes for AbstractBlob.ConvertToObject to
 * rebuild. ConvertToBlob recurses depth first: arrays, lists, dictionaries and three tuple shapes
 * become ordered child blobs. Strings, enums and value types keep their value in data. Every
 * object then also gets one child per JsonProperty field that AbstractHelpers finds. Problems such
 * as null inputs are written to the LogCache at diagnostic level instead of being thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using ZenviNix;

namespace MatchLogic
{
    public class AbstractConstruction
    {
        /// <summary>
        /// Used for every conversion made through this instance; the parameterless constructor
        /// creates its own.
        /// </summary>
        public LogCache logger;

        public AbstractConstruction(LogCache logger)
        {
            this.logger = logger;
        }

        public AbstractConstruction()
        {
            logger = new LogCache();
        }

        public void Log(string message)
        {
            logger.Log(LogCacheLevel.Diag,
                message);
        }

        /// <summary>
        /// Keeps array index order, which ConvertArrayObjects relies on when it writes values back
        /// by index; null elements become null entries.
        /// </summary>
        private List<AbstractBlob> ConvertToBlobArray(Array baseList)
        {
            List<AbstractBlob> containingSet = new List<AbstractBlob>();
            for (int i = 0;
                 i < baseList.Length;
                 i++)
            {
                AbstractBlob arrayObject = ConvertToBlob(baseList.GetValue(i),
                    "Array Item");
                containingSet.Add(arrayObject); //The order items were added matters
            }

            return containingSet;
        }

        private List<AbstractBlob> ConvertToBlobList(IList baseList)
        {
            List<AbstractBlob> containingSet = new List<AbstractBlob>();
            foreach (object listItem in baseList)
            {
                AbstractBlob listElemObject = ConvertToBlob(listItem,
                    "List Item");
                containingSet.Add(listElemObject);
            }

            return containingSet;
        }

        private List<AbstractBlob> ConvertToBlobDict(IDictionary baseDict)
        {
            List<AbstractBlob> containingSet = new List<AbstractBlob>();
            // Walks Keys and Values in step, so it relies on the dictionary listing both in
            // matching order; the result alternates key and value, as ConvertDictObjects expects.
            IEnumerator keys = baseDict.Keys.GetEnumerator();
            IEnumerator values = baseDict.Values.GetEnumerator();
            for (int i = 0;
                 i < baseDict.Count;
                 i++)
            {
                keys.MoveNext();
                AbstractBlob DictKeyObject = ConvertToBlob(keys.Current,
                    "Dictionary Key");
                values.MoveNext();
                AbstractBlob DictValObject = ConvertToBlob(values.Current,
                    "Dictionary Value");

                containingSet.Add(DictKeyObject);
                containingSet.Add(DictValObject);
            }

            return containingSet;
        }


        /// <summary>
        /// A null input is logged and gives null, which the collection helpers store as a null
        /// entry so that positions are kept.
        /// </summary>
        public AbstractBlob ConvertToBlob(object baseObject,
            string baseObjectName)
        {
            if (baseObject == null)
            {
                if (baseObjectName == null)
                {
                    Log($"The baseObject shouldn't be null. ObjectName is null");
                }
                else
                {
                    Log($"The baseObject {baseObjectName} shouldn't be null.");
                }

                return null;
            }

            if (baseObjectName == null)
            {
                Log($"The baseObjectName shouldn't be null");
            }

            // data_Type is the runtime type, so a field declared as a base type is rebuilt as its
            // actual subclass.
            AbstractBlob returnBlob =
                new AbstractBlob(baseObject.GetType(),
                    baseObjectName); //Generate the next link in the chain of object serialization.
            returnBlob.data = null; //Clear out

            if (baseObject.GetType().IsArray)
            {
                returnBlob.data_Fields = ConvertToBlobArray(baseObject as Array);
            }
            else if (baseObject is IList objList)
            {
                returnBlob.data_Fields = ConvertToBlobList(objList);
            }
            else if (baseObject is IDictionary objDict)
            {
                returnBlob.data_Fields = ConvertToBlobDict(objDict);
            }
            else if (baseObject is Tuple<string, string> tuple)
            {
                // typeof(string) names these items because either one may be null, and calling
                // GetType on null would throw.
                AbstractBlob Item1 = ConvertToBlob(tuple.Item1,
                    "Tuple " + typeof(string)
                        .Name + " Item1");
                AbstractBlob Item2 = ConvertToBlob(tuple.Item2,
                    "Tuple " + typeof(string)
                        .Name + " Item2");
                returnBlob.data_Fields.Add(Item1);
                returnBlob.data_Fields.Add(Item2);
            }
            else if (baseObject is Tuple<int, int> tuple2)
            {
                AbstractBlob Item1 = ConvertToBlob(tuple2.Item1,
                    "Tuple " + tuple2.Item1.GetType()
                        .Name + " Item1");
                AbstractBlob Item2 = ConvertToBlob(tuple2.Item2,
                    "Tuple " + tuple2.Item2.GetType()
                        .Name + " Item2");
                returnBlob.data_Fields.Add(Item1);
                returnBlob.data_Fields.Add(Item2);
            }
            else if (baseObject is Tuple<int, int, ActionDataStrings> tuple3)
            {
                AbstractBlob Item1 = ConvertToBlob(tuple3.Item1,
                    "Tuple " + tuple3.Item1.GetType()
                        .Name + " Item1");
                AbstractBlob Item2 = ConvertToBlob(tuple3.Item2,
                    "Tuple " + tuple3.Item2.GetType()
                        .Name + " Item2");
                AbstractBlob Item3 = ConvertToBlob(tuple3.Item3,
                    "Tuple " + tuple3.Item3.GetType()
                        .Name + " Item3");
                returnBlob.data_Fields.Add(Item1);
                returnBlob.data_Fields.Add(Item2);
                returnBlob.data_Fields.Add(Item3);
            }
            else if (baseObject is string)
            {
                returnBlob.data = baseObject;
            }
            else if (returnBlob.data_Type.IsEnum)
            {
                // Stores the enum's numeric value.
                returnBlob.data = (int)baseObject;
            }
            else if (returnBlob.data_Type.IsValueType ||
                     returnBlob.data_Type.IsPrimitive)
            {
                returnBlob.data = baseObject;
            }

            // Runs for every non-null object, collections included, so an object's JsonProperty
            // fields follow any element blobs in data_Fields.
            Dictionary<string, FieldInfo> objFields = AbstractHelpers.GetObjectsFields(baseObject);
            foreach (KeyValuePair<string, FieldInfo> field in objFields)
            {
                object nextObject = field.Value.GetValue(baseObject);
                if (nextObject == null)
                {
                    // A null field still gets a blob carrying the declared field type and
                    // data_Null, so the field keeps its place and is restored as null.
                    AbstractBlob nextBlobNull = new AbstractBlob(field.Value.FieldType,
                        field.Key);
                    nextBlobNull.data_Null = true;
                    returnBlob.data_Fields.Add(nextBlobNull);
                    continue;
                }

                AbstractBlob nextBlob = ConvertToBlob(nextObject, field.Key);
                returnBlob.data_Fields.Add(
                    nextBlob); //The order items were added to this list will be used to reify the object
            }

            return returnBlob;
        }
    }
}

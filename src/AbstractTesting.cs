/*
 * Compares an old object graph against a new one by reflection and records the reasons they differ
 * in an AbstractTestResults. The object overload is the entry point. It settles nulls and type
 * mismatches, then sends arrays, lists and dictionaries to their own overloads. Primitives, enums,
 * strings and other value types are compared by value, and a class's fields are walked
 * recursively. The new side may hold more than the old: arrays are compared index by index over
 * the old length, and lists and dictionaries only need each old item to be matched somewhere in
 * the new one. The collection overloads log element comparisons into a scratch results object and
 * copy its text to the caller's log only when they fail.
 */
using System;
using System.Collections;
using System.Globalization;

namespace MatchLogic
{
    using ZenviNix;
    using static AbstractHelpers;

    public class AbstractTesting
    {
        #region public methods
        /// <summary>
        /// Compares element i of the old array with element i of the new one for every old index,
        /// so extra trailing new elements are ignored; for example old {1,2} passes against new
        /// {1,2,3}, while old {1,2,3} against new {1,2} fails on the length check.
        /// </summary>
        static public bool EqualsTest(Array oldArray, Array newArray, AbstractTestResults abstractTestResults)
        {
            if (oldArray.Length > newArray.Length)
            {
                abstractTestResults.objectsAreEqual = false;
                abstractTestResults.Log("Array Sizes are different old - " +
                                oldArray.Length.ToString() + " > new - " +
                                newArray.Length.ToString() + "\n");
                return false;
            }
            // Element failures go to this scratch collector, so the caller's log receives them
            // only when the array as a whole fails.
            AbstractTestResults arrayOfFailures = new AbstractTestResults();
            bool result = true;
            // There is no early exit, so the log lists every mismatching element, not just the
            // first.
            for (int i = 0; i < oldArray.Length; i++)
            {
                bool arrayMatch = EqualsTest(oldArray.GetValue(i), newArray.GetValue(i),
                                             arrayOfFailures);
                result &= arrayMatch;
            }

            if (!result)
            {
                abstractTestResults.Log(arrayOfFailures.logger.GetRawText(LogCacheLevel.Diag, "\n"));
            }

            return result;
        }

        /// <summary>
        /// Order does not matter: each old element passes if any new element matches it, and equal
        /// old elements may all match the same new element, so old [1,1] against new [1,2] passes.
        /// </summary>
        static public bool EqualsTest(IList oldList, IList newList, AbstractTestResults abstractTestResults)
        {

            if (oldList.Count > newList.Count)
            {
                abstractTestResults.objectsAreEqual = false;
                abstractTestResults.Log("List old.Count - " +
                                oldList.Count + " > new.Count - " +
                                newList.Count + "\n");
                return false;
            }

            AbstractTestResults listOfFailures = new AbstractTestResults();
            listOfFailures.objectsAreEqual = true;

            foreach (var oldObject in oldList)
            {
                // Old MetaData entries whose string value appears in metaDataToSkip do not need a
                // counterpart in the new list.
                if (oldObject is MetaData metaData && metaData.value is string value && metaDataToSkip.Contains(value)) { continue; }

                var validObject = false;

                foreach (var newObject in newList)
                {
                    // Every attempt against a non-matching new element is logged into
                    // listOfFailures, and that collector is shared by all old elements, so its
                    // text also holds misses from earlier elements that later found a match.
                    validObject = EqualsTest(oldObject, newObject, listOfFailures);
                    if (validObject)
                    {
                        break;
                    }
                }

                // Stops at the first old element with no match anywhere in the new list.
                if (!validObject)
                {
                    abstractTestResults.objectsAreEqual = false;
                    abstractTestResults.Log(listOfFailures.logger.GetRawText(LogCacheLevel.Diag, "\n"));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each old key must match some new key under EqualsTest, so keys are compared structurally
        /// rather than by hash, and the scan costs old count times new count.
        /// </summary>
        static public bool EqualsTest(IDictionary oldDict, IDictionary newDict, AbstractTestResults abstractTestResults)
        {
            if (oldDict.Count > newDict.Count)
            {
                abstractTestResults.objectsAreEqual = false;
                abstractTestResults.Log("Dictionary old.Count - " +
                                oldDict.Count + " > new.Count - " +
                                newDict.Count + "\n");
                return false;
            }

            AbstractTestResults dictOfFailures = new AbstractTestResults();
            dictOfFailures.objectsAreEqual = true;

            if (oldDict.Count > 0)
            {
                var keyEnumerator = oldDict.Keys.GetEnumerator();
                while (keyEnumerator.MoveNext())
                {
                    var oldKey = keyEnumerator.Current;
                    var oldKeyValid = false;
                    var newKeyEnumerator = newDict.Keys.GetEnumerator();

                    while (newKeyEnumerator.MoveNext())
                    {
                        var newKey = newKeyEnumerator.Current;
                        oldKeyValid = EqualsTest(oldKey, newKey, dictOfFailures);

                        if (oldKeyValid)
                        {
                            // Once a key matches, both values are fetched with the old key, and a
                            // value mismatch fails at once without trying the remaining new keys.
                            oldKeyValid = EqualsTest(oldDict[oldKey], newDict[oldKey], dictOfFailures);
                            if (oldKeyValid)
                            {
                                break;
                            }
                            else
                            {
                                abstractTestResults.objectsAreEqual = false;
                                abstractTestResults.Log(oldKey + " stores unexpected values"
                                    + dictOfFailures.logger.GetRawText(LogCacheLevel.Diag, "\n") + "\n");
                                return false;
                            }
                        } //end if (oldKeyValid)
                    }

                    // Reached when the inner loop ran out of new keys without a structural key
                    // match.
                    if (!oldKeyValid)
                    {
                        abstractTestResults.objectsAreEqual = false;
                        abstractTestResults.Log(oldKey + " not found in Dictionary\n");
                        return false;
                    }
                }
            } // end if(oldDict.Count > 0)

            return true;
        }

        static public bool EqualsTest(object oldObject, object newObject, AbstractTestResults abstractTestResults)
        {
            // Two nulls count as equal; exactly one null fails and logs the non-null side.
            if (oldObject == null && newObject == null)
            {
                abstractTestResults.objectsAreEqual = true;
                return true;
            }
            else if (oldObject == null || newObject == null)
            {
                abstractTestResults.Log((oldObject == null ? newObject : oldObject) + " != null\n");
                abstractTestResults.objectsAreEqual = false;
                return false;
            }

            Type oldType = oldObject.GetType();
            Type newType = newObject.GetType();
            var result = oldType == newType;

            // Differing types carry on only when one side is an int, which is widened to long: old
            // 5 (int) against new 5L (long) becomes 5L against 5L and reaches the primitive
            // branch, because oldType still holds int. If neither side is an int, the comparison
            // fails here.
            if (!result)
            {
                if (oldType == typeof(int))
                {
                    oldObject = Convert.ChangeType(oldObject, typeof(long), CultureInfo.InvariantCulture);
                }
                else if (newObject is int)
                {
                    newObject = Convert.ChangeType(newObject, typeof(long), CultureInfo.InvariantCulture);
                }
                else
                {
                    abstractTestResults.Log(oldType + " != " + newType + "\n");
                    abstractTestResults.objectsAreEqual = false;
                    return false;
                }
            }

            // Dispatch uses oldType, which still holds the type from before any conversion, so a
            // widened int is handled as a primitive.
            if (oldType.IsArray)
            {
                result = EqualsTest(oldObject as Array, newObject as Array, abstractTestResults);
            }
            else if (oldObject is IList)
            {
                result = EqualsTest(oldObject as IList, newObject as IList, abstractTestResults);
            }
            else if (oldObject is IDictionary)
            {
                result = EqualsTest(oldObject as IDictionary, newObject as IDictionary, abstractTestResults);
            }
            else if (oldType.IsPrimitive)
            {
                result = oldObject.Equals(newObject);
                if (!result)
                {
                    abstractTestResults.objectsAreEqual = false;
                    abstractTestResults.Log("Value - " + oldType + " - " + oldObject + " != " + newObject + "\n");
                }
            }
            else if (oldType.IsEnum)
            {
                // Enums are compared by casting both boxed values to int.
                result = ((int)oldObject).Equals((int)newObject);
                if (!result)
                {
                    abstractTestResults.objectsAreEqual = false;
                    abstractTestResults.Log("Value - " + oldType + " - " + oldObject + " != " + newObject + "\n");
                }
            }
            else if (oldType.IsValueType || oldObject is string)
            {
                // Non-primitive value types and strings are compared through their own Equals.
                result = oldObject.Equals(newObject);
                if (!result)
                {
                    abstractTestResults.objectsAreEqual = false;
                    abstractTestResults.Log("Value - " + oldType + " - " + oldObject + " != " + newObject + "\n");
                }
            }
            else if (oldType.IsClass)
            {
                // The types are equal here, so each old field name is looked up directly in the
                // new object's fields.
                var oldFields = GetObjectsFields(oldObject);
                var newFields = GetObjectsFields(newObject);
                var validField = false;

                foreach (var fieldKeyPair in oldFields)
                {
                    // Field names listed in fieldsToSkip are left out of the comparison.
                    if (fieldsToSkip.Contains(fieldKeyPair.Key))
                    {
                        continue;
                    }

                    var oldValue = fieldKeyPair.Value.GetValue(oldObject);
                    var newValue = newFields[fieldKeyPair.Key].GetValue(newObject);

                    // A non-null pair recurses and logs straight into the caller's results; a pair
                    // with a null is equal only when both sides are null.
                    if (oldValue != null && newValue != null)
                    {
                        validField = EqualsTest(oldValue, newValue, abstractTestResults);
                    }
                    else
                    {
                        validField = newValue == oldValue;
                    }
                    // The first unequal field ends the comparison.
                    if (!validField)
                    {
                        abstractTestResults.objectsAreEqual = false;
                        abstractTestResults.Log("Class - " + oldType + " Field - " + fieldKeyPair.Key + " not equal.\n");
                        return false;
                    }
                }
            } // end else if (oldType.IsClass)
            else
            {
                // Types that fit none of the branches above are logged as possibly unsupported and
                // clear objectsAreEqual.
                abstractTestResults.objectsAreEqual = false;
                abstractTestResults.Log("Possible error - does " + oldType + " need support?\n");
            }

            return result;
        }
        #endregion
    }
}

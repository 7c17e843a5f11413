/*
 * Converts a ReadOnlyCollection<string> of entity IDs into a ReadOnlyCollection<CardAddress>, one
 * address per ID in order. The rule is registered for the target collection type.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace MatchLogic
{
    public class CardAddressReadOnlyCollectionFieldSubstitutionRule : FieldSubstitutionRule
    {
        public CardAddressReadOnlyCollectionFieldSubstitutionRule() : base(typeof(ReadOnlyCollection<CardAddress>))
        {
        }

        public override object FieldSubstitute(object baseField)
        {
            var expectedType = typeof(ReadOnlyCollection<string>);
            var currentType = baseField.GetType();

            TestBaseField(expectedType, currentType);

            var convertedField = baseField as ReadOnlyCollection<string>;
            var substitutedList = new List<CardAddress>();

            foreach (var entityID in convertedField)
            {
                substitutedList.Add(new CardAddress() { entityID = entityID });
            }

            // The wrapper holds a list built locally here, so no other reference can change its
            // contents.
            return new ReadOnlyCollection<CardAddress>(substitutedList);
        }
    }
}

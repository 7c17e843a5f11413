/*
 * Builds an energy requirement string by repeating a configured energy string a configured number
 * of times, both evaluated against the owning entity and the state captured at construction.
 */
using System.Linq;

namespace MatchLogic
{
    public class EntitySelectionEnergyRequirementsProvider
    {
        private SelectionGroupSettings _selectionGroupSettings;
        private MatchEntity _selfEntity;
        private StateInformation _stateInformation;

        public EntitySelectionEnergyRequirementsProvider(
            SelectionGroupSettings selectionGroupSettings,
            MatchEntity selfEntity,
            StateInformation stateInformation)
        {
            _selectionGroupSettings = selectionGroupSettings;
            _selfEntity = selfEntity;
            _stateInformation = stateInformation;
        }

        public string GetEnergyRequirements()
        {
            // With no multiplier configured the string appears once, and with no energy selection
            // the result is empty. For example, energy "AB" with multiplier 3 gives "ABABAB". A
            // negative multiplier makes Enumerable.Repeat throw ArgumentOutOfRangeException.
            var multiplier = _selectionGroupSettings.energySelectionMultiplier?.GetValue(_selfEntity, _stateInformation) ?? 1;

            var energyString = _selectionGroupSettings.energySelection?.GetValue(_selfEntity, _stateInformation) ?? string.Empty;
            return string.Concat(Enumerable.Repeat(energyString, multiplier));
        }


    }
}

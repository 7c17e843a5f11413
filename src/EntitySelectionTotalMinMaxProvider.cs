/*
 * Computes the overall minimum and maximum number of entities a selection allows across its
 * groups. Each method sums the per-group bounds. With a single group, or none, that sum is
 * returned. With several groups, the selection-wide setting evaluated for the owning entity
 * replaces the sum, which is used only when that setting is null.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class EntitySelectionTotalMinMaxProvider
    {
        private readonly MatchEntity _selfEntity;
        private readonly EntitySelectionSettings _entitySelectionSettings;
        private readonly StateInformation _stateInformation;
        private readonly List<SelectionGroup> _selectionGroups;

        public EntitySelectionTotalMinMaxProvider(
            MatchEntity selfEntity, EntitySelectionSettings entitySelectionSettings, StateInformation stateInformation,
            List<SelectionGroup> selectionGroups)
        {
            _selfEntity = selfEntity;
            _entitySelectionSettings = entitySelectionSettings;
            _stateInformation = stateInformation;
            _selectionGroups = selectionGroups;
        }
        
        public int GetTotalMaxAmountForSelection()
        {
            var maxTotal = 0;
            foreach (var group in _selectionGroups)
            {
                maxTotal += group.maxAmount;
            }
            var finalMax = maxTotal;

            // For example, groups with max 2 and 3 sum to 5, but because there are two groups the
            // configured selection-wide max, say 4, is returned instead. An empty group list
            // yields 0.
            if (_selectionGroups.Count > 1)
            {
                finalMax = _entitySelectionSettings.maxSelectionAmount?.GetValue(_selfEntity, _stateInformation) ?? maxTotal;
            }

            return finalMax;
        }

        public int GetTotalMinAmountForSelection()
        {
            var minTotal = 0;
            foreach (var group in _selectionGroups)
            {
                minTotal += group.minAmount;
            }
            var finalMin = minTotal;

            if (_selectionGroups.Count > 1)
            {
                finalMin = _entitySelectionSettings.minSelectionAmount?.GetValue(_selfEntity, _stateInformation) ?? minTotal;
            }

            return finalMin;
        }
    }
}

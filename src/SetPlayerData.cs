/*
 * Adjusts one battle-flag counter on each player entity in a target grouping. It either overwrites
 * the count with an evaluated number or adds that number through IncrementMatchData. Targets are
 * resolved first, then the number. Either step may leave the operation waiting for input, which
 * makes the method return false with nothing changed. No modification is recorded.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    public class SetPlayerData : SubAction
    {
        [JsonProperty] public MatchBattleFlag battleFlag;
        /// <summary>
        /// true assigns the count outright; false passes the number to IncrementMatchData.
        /// </summary>
        [JsonProperty] public bool setValue = false;
        [JsonProperty] public NumberVariableTotal numberValue = new NumberVariableTotal();
        [JsonProperty] public EntityGrouping target = new EntityGrouping();

        [JsonConstructor]
        public SetPlayerData() { }

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            List<MatchEntity> entities = target.GetEntities(selfEntity, stateInformation);
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }

            // A null numberValue counts as 0, which makes an overwrite reset the counter to zero.
            int matchNumberValue = numberValue?.GetValue(selfEntity, stateInformation) ?? 0;
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }

            for (int i = 0; i < entities.Count; i++)
            {
                // Entities that are not PlayerEntity are skipped without error.
                if (entities[i] is PlayerEntity player)
                {
                    if (setValue)
                    {
                        // The int is cast to uint, so the stored count is the unsigned form of the
                        // evaluated value.
                        player.battleFlagCounts[battleFlag] = (uint)matchNumberValue;
                    }
                    else
                    {
                        player.IncrementMatchData(battleFlag, matchNumberValue);
                    }
                }
            }

            // Returns true even when no target was a player.
            return true;
        }


        #region Client-only functions
        internal override List<Tuple<string, string>> GetLocParams()
        {
            List<Tuple<string, string>> locParamList = new List<Tuple<string, string>>();

            return locParamList;
        }
        #endregion

        public override SubActionType GetSubActionType()
        {
            return SubActionType.SetPlayerData;
        }
    }
}

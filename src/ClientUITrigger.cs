using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Newtonsoft.Json;

namespace MatchLogic
{
    /// <summary>
    /// A SubAction that triggers a UI action on the player
    /// </summary>
    [Serializable]
    public class ClientUITrigger : SubAction
    {
        /// <summary>
        /// The Trigger to show on the EntityCategoryPlayerSubset
        /// </summary>
        [JsonProperty] [DefaultValue(ClientTrigger.ShowMessageBar)]
        public ClientTrigger triggerKey;

        /// <summary>
        /// What numerical value to send along this action.
        /// Can be used to determine how much damage to show in a Hit Event Animation
        /// </summary>
        [JsonProperty]
        public NumberVariableTotal numberValue = new NumberVariableTotal();

        /// <summary>
        /// What string value to send along this action.
        /// Can be used to determine what string value to show in a display message action
        /// </summary>
        [JsonProperty]
        public StringVariableTotal stringValue = new StringVariableTotal();

        /// <summary>
        /// Which Entity the trigger is directed to.
        /// </summary>
        [JsonProperty] [DefaultValue(EntityCategoryPlayerSubset.Both)]
        public EntityCategoryPlayerSubset sendToPlayer;

        /// <summary>
        /// Set this to true to replace the semicolon separated entity IDs in the string value with the names of those entities
        /// </summary>
        [JsonProperty]
        public bool convertIdsToEntities;

        /// <summary>
        /// Determines where to originate this ClientUITrigger.
        /// For instance, if you want to make the coin flip happen off a Kriss Kross,
        /// set this grouping to the CoinFlip Card Entity group
        /// </summary>
        [JsonProperty]
        public EntityGrouping originEntity = new EntityGrouping();

        /// <summary>
        /// If true, the action will use the originEntity for ClientEventPackage.originalEvent
        /// </summary>
        [JsonProperty]
        public bool overrideOriginEntity;
        
        /// <summary>
        /// Should correspond 1:1 with the entity that is sent on the trigger event.
        /// Each string should be the entityID of the entity
        /// </summary>
        [JsonProperty]
        public List<string> actionEntityIDs = new List<string>();
        
        /// <summary>
        /// An action Vfx associated with the trigger
        /// </summary>
        [JsonProperty]
        public ActionVFX actionVfx;
        
        /// <summary>
        /// If desired, provide a list of tuples that will define custom loc params
        ///   based on the execution of the subaction. First entry of the tuple defines The
        ///   loc param name, and the second one defines the loc param value. Each entry in locParamOverrides
        ///   will be appended to the LocParameterProvider's List(Tuple(string,string))
        /// </summary>
        [JsonProperty]
        public List<Tuple<StringVariableTotal, StringVariableTotal>> locParamOverrides;

        /// <summary>
        /// Default constructor.
        /// </summary>
        [JsonConstructor]
        public ClientUITrigger()
        {
        }

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            // A value of 0 is sent when numberValue is null. Reading it may put the operation into
            // WaitingForInput, so the method returns false and runs again once the input arrives.
            int value = numberValue?.GetValue(selfEntity, stateInformation) ?? 0;
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput) return false;
                
            // This is checked for WaitingForInput on its own, since the string value can also ask
            // for input even when the number did not.
            string stringVal = stringValue?.GetValue(selfEntity, stateInformation) ?? "";
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput) return false;
            
            // IDs that match no entity are skipped and add no separator. If none match, the
            // builder stays empty and the raw string is kept.
            if (convertIdsToEntities)
            {
                StringBuilder sb = new StringBuilder();
                // The input is split on ';', so "a;b" yields two lookups. A trailing ';' adds an
                // empty ID, which is skipped once the lookup returns null.
                string[] ids = stringVal.Split(';');
                foreach(var entityId in ids)
                {
                    MatchEntity entity = stateInformation.matchOperation.workingBoard.GetEntityByID(entityId);
                    if (entity != null)
                    {
                        // Entity kinds not listed here add no name but still get the two-space
                        // separator below, so "name  " spacing can repeat.
                        switch (entity)
                        {
                            case PlayerEntity player:
                                sb.Append(player.userName);
                                break;
                            case CardEntity cardEntity:
                                sb.Append(cardEntity.cardName);
                                break;
                            case BoardEntity _:
                                sb.Append("Match Board");
                                break;
                        }

                        sb.Append("  ");
                    }
                }

                // The string is replaced only when at least one entity resolved; otherwise the raw
                // ID string stays visible.
                if (sb.Length > 0)
                {
                    stringVal = sb.ToString();
                }
            }

            string actionProcessID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            string subActionProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            var pos = stateInformation.actionOriginPos;

            var locParams = GetLocParamsForCurrentState(parentAction, selfEntity, stateInformation);
            
            // The origin falls back to selfEntity when the override is off or the grouping yields
            // no entities. Only the first entity found is used.
            var originEntity = selfEntity;
            if (overrideOriginEntity)
            {
                var entities = this.originEntity.GetEntities(selfEntity, stateInformation);
                if (entities != null && entities.Count > 0)
                {
                    originEntity = entities[0];
                }
            }
            
            CreateUITriggerModification createUITriggerMod;

            // The two booleans passed after the process IDs select player 1 and player 2. Both is
            // true/true; otherwise ShouldUseP1 decides which single side receives it.
            if (sendToPlayer == EntityCategoryPlayerSubset.Both)
            {
                createUITriggerMod = new CreateUITriggerModification(parentAction, originEntity, pos, actionProcessID, subActionProcessID, 
                                                                 true, true, triggerKey, value, stringVal, locParams);
            }
            else if (EntityLocation.ShouldUseP1(selfEntity, stateInformation, sendToPlayer))
            {
                createUITriggerMod = new CreateUITriggerModification(parentAction, originEntity, pos, actionProcessID, subActionProcessID, 
                                                                 true, false, triggerKey, value, stringVal, locParams);
            }
            else
            {
                createUITriggerMod = new CreateUITriggerModification(parentAction, originEntity, pos, actionProcessID, subActionProcessID, 
                                                                 false, true, triggerKey, value, stringVal, locParams);
            }

            stateInformation.matchOperation.AddModification(createUITriggerMod);

            return true;
        }
        
        /// <summary>
        /// The defaults are added first so that overrides with the same key replace them in place
        /// rather than producing duplicate keys.
        /// </summary>
        private List<Tuple<string,string>> GetLocParamsForCurrentState(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            var output = new List<Tuple<string, string>>();
            var provider = new LocParameterProvider();

            output.Add(provider.GetActionCardGuidParam(selfEntity));
            output.Add(provider.GetActionSourceIdParam(parentAction));

            if (locParamOverrides != null)
            {
                foreach (var param in locParamOverrides)
                {
                    // An override with either half null is skipped whole, not sent with an empty
                    // value.
                    if (param.Item1 == null || param.Item2 == null)
                    {
                        continue;
                    }
                    
                    var locParam = new Tuple<string, string>(
                        param.Item1.GetValue(selfEntity, stateInformation),
                        param.Item2.GetValue(selfEntity, stateInformation));

                    // Keys are matched by exact string equality. A later override with the same
                    // key replaces an earlier one, so the last one wins.
                    int existingEntryIndex = output.FindIndex(param => param.Item1 == locParam.Item1);

                    if (existingEntryIndex != -1)
                    {
                        output[existingEntryIndex] = locParam;
                    }
                    else
                    {
                        output.Add(locParam);
                    }
                }
            }
            
            return output;
        }

        /// <summary>
        /// This returns an empty list. The loc params actually sent are built at run time by
        /// GetLocParamsForCurrentState.
        /// </summary>
        internal override List<Tuple<string,string>> GetLocParams()
        {
            return new List<Tuple<string, string>>();
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.ClientUITrigger;
        }
    }
}

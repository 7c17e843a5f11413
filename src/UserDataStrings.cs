using System;
using Newtonsoft.Json;

namespace MatchLogic {
    /// <summary>
    /// Access to data on the user.
    /// </summary>
    [Serializable]
    public class UserDataStrings : StringVariable {

        /// <summary>
        /// The user data type to retrieve.
        /// </summary>
        public enum UserField {
            NONE,
            
            PlayerName,
            LastUsedAttack,
            LastUsedAttackID,
            LastUsedAttackerName,
            /// <summary>
            /// Explicit numbers fix each member's value, so declaration order differs from value
            /// order: LastUsedAttackerName is 4, PlayerPlayedCardsFromHandThisTurn is 5 and
            /// LastUsedAttackerID is 6.
            /// </summary>
            LastUsedAttackerID = 6,
            PlayerPlayedCardsFromHandThisTurn = 5
        }

        /// <summary>
        /// The player to retrieve the data from.
        /// </summary>
        [JsonProperty]
        [System.ComponentModel.DefaultValue(EntityCategoryPlayerSubset.Both)]
        public EntityCategoryPlayerSubset player;

        /// <summary>
        /// The user data type to retrieve.
        /// </summary>
        [JsonProperty]
        [System.ComponentModel.DefaultValue(UserField.LastUsedAttack)]
        public UserField userField;
        
        [JsonConstructor]
        public UserDataStrings() {
        }
        
        /// <summary>
        /// Evaluates the data requested and places it within a string to use whenever needed.
        /// </summary>
        /// <param name="selfEntity">The entity who owns this variable.</param>
        /// <param name="stateInformation">The state of the game, which contains important information like the board state and which entities are visible.</param>
        /// <returns>Returns the value stored within the variable as a string.</returns>
        public override string GetValue(MatchEntity selfEntity, StateInformation stateInformation) {
            // Stays empty for NONE and when no played card resolves.
            string toReturn = "";
            
            PlayerEntity toParse;
            // The player subset is resolved against the owning entity, so the same variable can
            // read either side of the board.
            if (EntityLocation.ShouldUseP1(selfEntity, stateInformation, player)) {
                toParse = stateInformation.matchOperation.workingBoard.player1;
            }
            else {
                toParse = stateInformation.matchOperation.workingBoard.player2;
            }
            
            switch (userField) {
                case UserField.NONE:
                    break;

                case UserField.PlayerName:
                    toReturn = toParse.userName;
                    break;

                case UserField.PlayerPlayedCardsFromHandThisTurn:
                    // Stored as bracketed card IDs joined by ';', e.g. "[12];[34]", and returned
                    // as bracketed names, e.g. "[Name A];[Name B]".
                    var cardIdsPlayedFromHand = toParse.GetMetaData<string>(MetaDataKey.CardsPlayedFromHandThisTurn);
                    if (string.IsNullOrEmpty(cardIdsPlayedFromHand))
                    {
                        break;
                    }
                    var builder = new System.Text.StringBuilder();
                    foreach (var cardPlayedReferenceId in cardIdsPlayedFromHand.Split(';'))
                    {
                        // IDs that resolve to nothing, or to an entity that is not a CardEntity,
                        // are skipped.
                        var cardPlayed = stateInformation.matchOperation.workingBoard.GetEntityByID(cardPlayedReferenceId.TrimStart('[').TrimEnd(']')) as CardEntity;
                        if (cardPlayed != null) {
                            // The separator goes only between appended names, so skipped IDs leave
                            // no stray ';'.
                            if (builder.Length > 0) {
                                builder.Append(";");
                            }
                            builder.Append("[");
                            builder.Append(cardPlayed.cardName);
                            builder.Append("]");
                        }
                    }
                    toReturn = builder.ToString();
                    break;
                
                case UserField.LastUsedAttack:
                    toReturn = toParse.GetMetaData<string>(MetaDataKey.PlayerLastUsedAttack);
                    break;
                
                case UserField.LastUsedAttackID:
                    toReturn = toParse.GetMetaData<string>(MetaDataKey.PlayerLastUsedAttackID);
                    break;
                
                case UserField.LastUsedAttackerName:
                    toReturn = toParse.GetMetaData<string>(MetaDataKey.PlayerLastUsedAttackerName);
                    break;
                
                case UserField.LastUsedAttackerID:
                    toReturn = toParse.GetMetaData<string>(MetaDataKey.PlayerLastUsedAttackerID);
                    break;
                
                default:
                    // Reached by numbers outside the enum, such as an unknown value read from
                    // data.
                    throw new ArgumentOutOfRangeException(nameof(userField), "Unhandled UserField: " + userField);
            }

            return toReturn;
        }
    }
}

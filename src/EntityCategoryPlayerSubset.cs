/*
 * Names the player subsets an entity category can point at. Most come in Player/Opponent pairs on
 * consecutive values, Both stands alone at 17, and NONE is 0.
 */
namespace MatchLogic
{
    public enum EntityCategoryPlayerSubset
    {
        /// <summary>
        /// Values are explicit, and 1 to 5, 10, 11 and 14 are unused, so a new member needs its own
        /// unused number.
        /// </summary>
        NONE = 0,
        OperationPlayer = 6,
        OperationOpponent = 7,
        Player1 = 8,
        Player2 = 9,
        SelfPlayer = 12,
        SelfOpponent = 13,
        EventTriggerPlayer = 15,
        EventTriggerOpponent = 16,
        Both = 17,
        ActionPlayer = 18,
        ActionOpponent = 19,
        EffectOriginPlayer = 20,
        EffectOriginOpponent = 21,
        CurrentPlayer = 22,
        CurrentOpponent = 23,
        NextTurnPlayer = 24,
        NextTurnOpponent = 25
    }
}

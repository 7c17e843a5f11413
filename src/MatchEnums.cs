namespace MatchLogic
{
    /// <summary>
    /// All the specific condition flags an action can have
    /// </summary>
    public enum ActionProperties
    {
        NONE,
        /// <summary>
        /// NormalAttack (1), GxAttack (2) and VStarAttack (4) are single bits, but NormalAbility
        /// (5) and VStarAbility (6) are not. 5 equals VStarAttack|NormalAttack, and AnyAbility
        /// equals 7. Bitwise tests that mix attacks and abilities therefore overlap.
        /// </summary>
        NormalAttack = 1,
        GxAttack = 2,
        VStarAttack = 4,
        /// <summary>
        /// Equals 3. It does not include VStarAttack.
        /// </summary>
        AnyAttack = NormalAttack | GxAttack,
        NormalAbility = 5,
        VStarAbility = 6,
        AnyAbility = NormalAbility | VStarAbility,
    }

    /// <summary>
    /// Types of base actions
    /// </summary>
    public enum ActionType
    {
        NONE,
        Attack,
        Ability,
        Trainer,
        Game,
        Debug,
        /// <summary>
        /// Value 7 is given explicitly, so 6 is unused. Stadium is 8 and SpecialEnergy is 9.
        /// </summary>
        Retreat = 7,
        Stadium,
        SpecialEnergy,
        Any
    }

    /// <summary>
    /// Visual effects shown for an action
    /// </summary>
    public enum ActionVFX
    {
        NONE,
        BasicBlock,
        Fizzle,
        Fail,
        Confusion,
        TeraBlock,
        EffectSpecial
    }

    /// <summary>
    /// All the flags for Filtering for attached entities
    /// </summary>
    public enum AttachType
    {
        NONE,
        Energy,
        Tool,
        Daldedor,
        Stadium
    }

    /// <summary>
    /// Defines where a card or entity is in the channel spectrum
    /// </summary>
    public enum BoardPos
    {
        NONE,
        Board,
        BoardStadium,
        Player1,
        Player2,
        Player1VisiblePending,
        Player2VisiblePending,
        Player1Deck,
        Player2Deck,
        Player1Discard,
        Player2Discard,
        Player1Hand,
        Player2Hand,
        Player1Bench,
        Player2Bench,
        Player1Active,
        Player2Active,
        Player1LostZone,
        Player2LostZone,
        Player1Prize,
        Player2Prize,
        Player1HiddenPending,
        Player2HiddenPending
    }

    /// <summary>
    /// Defines an extra States that certain Cards can be in
    /// </summary>
    public enum CardSpecializedState
    {
        NONE = 0,
        PrizeCardPending = 1,
        PrizeCardPlayed = 2,
        RetreatEnergyDiscard = 3
    }

    /// <summary>
    /// Triggers to the client
    /// </summary>
    public enum ClientTrigger
    {
        NONE,
        DisplayMulligan,
        SetupState,
        Coinflip,
        ShowMessageBar,
        /// <summary>
        /// 5 is skipped. ActionEffect, Knockout and VUnion follow as 7, 8 and 9.
        /// </summary>
        RockPaperScissorsResult = 6,
        ActionEffect,
        Knockout,
        VUnion
    }

    /// <summary>
    /// Data for a coin flip
    /// </summary>
    public enum CoinFlipOutcome
    {
        NONE,
        Heads,
        Tails,
        ReFlip,
        Accept
    }

    public enum CoinFlipType
    {
        JustFlip,
        GoToSubAction,
        InsertActions
    }

    /// <summary>
    /// Data for a filter
    /// </summary>
    public enum DetermineStatusEffectsFilter
    {
        ByType,
        ByApplicationType,
        FromEntity,
        FromEntityWithVisualOverride,
    }

    /// <summary>
    /// Attack end results
    /// </summary>
    public enum EndTurnReason
    {
        EndedTurn,
        TimedOut,
        UsedAttack,
        EndedTurnDueToEffect
    }

    /// <summary>
    /// All the entity categories in an operation process
    /// </summary>
    public enum EntityCategory
    {
        NONE = 0,

        // States inside the duelTrack which have a concrete location as a static
        // The actual entity in these states is defined in the Globals file 
        Stadium = 1,
        Board = 2,

        // Identifiers for the entities participating as target and origin in a match operation
        OperationOrigin = 3,
        OperationTarget = 4,

        OperationPlayer = 5,
        OperationOpponent = 6,

        Player1 = 7,
        Player2 = 8,

        /// <summary>
        /// Refer to the entity of the "main body such as Daldedor, the whole trainer Card, ect.."
        /// Basically when this is used it needs to look for the parent entity or return itself as this is the main body 
        /// </summary>
        Self = 9,
        SelfPlayer = 11,
        SelfOpponent = 12,

        /// <summary>
        /// Refer to the entity of the "main body such as Daldedor, the whole trainer Card, ect.."
        /// of the player that is currently playing (which is different depending if we are at the start of an action,
        /// or if we are in an effect for example, due to calling the orders of turns at the end of a whole Trainer card effect)
        /// </summary>
        CurrentPlayer = 42,
        /// <summary>
        /// Refer to the entity of the "main body such as Daldedor, the whole trainer Card, ect.."
        /// of the player that is currently not playing
        /// </summary>
        CurrentOpponent = 43,

        /// <summary>
        /// Refer to the entity of the "main body such as Daldedor, the whole trainer Card, ect.."
        /// of the player that plays the next turn - important in delayed actions
        /// </summary>
        NextTurnPlayer = 44,
        /// <summary>
        /// Refer to the entity of the "main body such as Daldedor, the whole trainer Card, ect.."
        /// of the player that doesn't plays the next turn - important in delayed actions
        /// </summary>
        NextTurnOpponent = 45,

        // These entities are related to the actual action and refers to the very first source of that action
        // as seen from the OP player's perspective (e.g. like Dynamic Tree knocking out a GX attack)
        EventTrigger = 13,
        EventTriggerPlayer = 14,
        EventTriggerOpponent = 15,
        EventTarget = 36,

        // Filter entities are used to create lists of entities based on filtering criteria
        EntityFilterCard = 31,
        EffectOrigin = 35,

        // Use these to denominate actions directly targeting entities
        TargetedEntity = 32,
        TargetedEntityPlayer = 33,
        TargetedEntityOpponent = 34,

        // These entities are occurring during an action and typically denominate a player provided or otherwise arbitrary
        // entity in the action (such as an entity in a block code that is encapsulated and created at runtime)
        ActionEntity = 20,
        ActionPlayer = 21,
        ActionOpponent = 22,
        CoinFlipEntity = 38,
        CoinFlipPlayer = 39,
        CoinFlipOpponent = 40,
        PreviousInput = 23,
        PreviousTarget = 41,

        // Previous
        PlayerLastTurnAttacker = 24,
        OpponentLastTurnAttacker = 25,

        LastTurnKOPlayerDaldedor = 26,
        LastTurnKOOpponentDaldedor = 27,

        CardsAttachedFromHandToSelfThisTurn = 37,
        OperationPlayerCardsPlayedFromHandThisTurn = 28,
        PlayerCardsHealedThisTurn = 30,
        SavedEntities = 29,

        TopmostAttachedDaldedor = 46, //Topmost attached daldedor of a target Daldedor
    }
}

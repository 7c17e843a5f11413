/*
 * Collects the enums the match logic shares: battle statistics flags, event types, match modes,
 * metadata keys, operation kinds and statuses, durations, player numbers, queue algorithms, RPS
 * outcomes, rule types, saved variable types, special conditions and status effect settings. Most
 * give NONE the value 0, so a default or unset field reads as NONE. Numbers are explicit and are
 * often grouped by topic rather than in sequence, with gaps, so a new member needs a number no
 * other member uses.
 */
namespace MatchLogic
{
    /// <summary>
    /// Statistics tracked for a match, grouped by numeric range: overall counts 1 to 3, cards
    /// played 4 to 11, cards used 20 to 22, retreats 35, attacks and damage 50 to 66, coin flips
    /// and mulligans 100 to 103, game end data 200 to 202, stadiums 301, and per-entity counts from
    /// 400.
    /// </summary>
    public enum MatchBattleFlag
    {
        NONE = 0,

        // Overall
        TotalDamage = 1,
        PrizeCardsTaken = 2,
        TurnsPlayed = 3,

        // Cards Played - must stay in the same order, must end on evolutions
        CardsPlayedDaldedor = 4,
        CardsPlayedStadium = 5,
        CardsPlayedTool = 6,
        CardsPlayedSupporter = 7,
        CardsPlayedBasicEnergy = 8,
        CardsPlayedSpecialEnergy = 9,
        CardsPlayedItem = 10,

        /// <summary>
        /// CardsPlayedEvolutions at 11 closes the card-played range, which runs 4 to 11 without
        /// gaps.
        /// </summary>
        CardsPlayedEvolutions = 11, 

        // Cards used
        CardsDrawnFromDeck = 20,
        CardsDiscarded = 21,
        CardsPulledFromDiscard = 22,

        // Daldedor Retreated
        DaldedorRetreated = 35,

        // Attacks Used
        AttacksUsed = 50,
        AbilitiesUsed = 55,
        DamageDealt = 60,
        DamageDealtSpecialConditions = 61,
        DamageReceived = 62,
        DamageHealed = 63,
        DaldedorKnockedOut = 64,
        SelfDaldedorKnockedOut = 65,
        DamageDealtCounters = 66,

        // Coin Flips
        CoinsFlipped = 100,
        CoinFlipHeads = 101,

        // Mulligan Count
        MulliganCount = 102,
        MulliganCardsTaken = 103,

        // Game Ending Reason
        GameEndReason = 200,
        PlayerMatchTime = 201,
        PlayerMatchMode = 202,

        // Stadiums
        StadiumsUsed = 301,

        //Daldedor Specific Awards
        CardEntityTurnsInActiveSpot = 400,
        CardEntityTotalDamageDone = 401,
        CardEntityTimesDrawn = 402,
        /// <summary>
        /// Value 403 is unused, so the per-entity flags run 400 to 414 with one gap.
        /// </summary>
        CardEntityTimesDiscarded = 404,
        CardEntityTimesUseAttack = 405,
        CardEntityTimesUseAbility = 406,
        CardEntityTotalDamageReceived = 407,
        CardEntityTotalDamageHealed = 408,
        CardEntityTotalKnockOuts = 409,
        CardEntityTimesKnockedOut = 410,
        CardEntityTimesPulledFromDiscard = 411,
        CardEntityUsedGxAttack = 412,
        CardEntityUsedVStarPower = 413,
        CardEntityIsStarter = 414,
    }

    /// <summary>
    /// Members are listed by game phase, not by number. Values run from 1 to 88, with 12 to 14
    /// unused. Enum.GetValues and any sort by value follow the numbers, not this listing.
    /// </summary>
    public enum MatchEventType
    {
        NONE = 0,

        Any = 1,
        /// <summary>
        /// The before-event here is 63 while AttachingEnergy is 2, so comparing values cannot tell
        /// which comes first in play.
        /// </summary>
        BeforeAttachingEnergy = 63,
        AttachingEnergy = 2, // for special cases not covered under basic or special
        AttachingBasicEnergy = 3,
        AttachingSpecialEnergy = 4,
        AttachingTool = 5,
        BeforeEvolvingDaldedor = 64,
        EvolvingDaldedor = 6,
        AfterEvolvingDaldedor = 65,
        PlacingDaldedor = 39,
        PlacingDaldedorActive = 7,
        PlacingDaldedorBench = 8,
        BeforeRetreatingDaldedor = 85,
        RetreatingDaldedor = 21,
        PlacingStadium = 34,
        Quit = 38,
        /// <summary>
        /// Attacking has consecutive before, during and after values, 9, 10 and 11. Ability events
        /// use 15 to 17 in the same order, and trainer events use 25 to 27.
        /// </summary>
        BeforeAttacking = 9,
        Attacking = 10,
        AfterAttacking = 11,
        AfterActionFizzled = 82,
        AfterActionFizzledImmediate = 83,
        BeforeUsingAbility = 15,
        UsingAbility = 16,
        AfterUsingAbility = 17,
        AttemptToPlayTrainer = 86,
        BeforePlayingTrainer = 25,
        PlayingTrainer = 26,
        AfterPlayingTrainer = 27,
        BeforeUsingSpecialEnergy = 44,
        UsingSpecialEnergy = 45,
        AfterUsingSpecialEnergy = 46,
        BeforePrizeAwarded = 56,
        AwardPrize = 57,
        AfterPrizeAwarded = 59,
        BeforeTurnEndAttackCheck = 58,
        BeforeTurnEndEffectCheck = 62,
        BeforeEndTurn = 76,
        DuringEndTurn = 18,
        AfterEndTurn = 77,
        DaldedorCheckupAbilities = 47,
        DaldedorCheckupSpecialConditions = 19,
        DaldedorCheckupStadium = 61,
        StartTurn = 20,
        /// <summary>
        /// The draw-phase events run 48 to 50 in before, during, after order, while StartTurn
        /// itself is 20.
        /// </summary>
        StartTurnBeforeDrawCard = 48,
        StartTurnDrawCard = 49,   
        StartTurnAfterDrawCard = 50,
        StartGame = 24,
        StartingCoinFlip = 22,
        StartingDeal = 23,
        WinCheck = 35,
        DebugActions = 36,
        GameStateCheck = 32,
        BenchLimitCheck = 74,
        ToolLimitCheck = 79,
        /// <summary>
        /// Knockout handling uses 60, 30, 54 and 31 in listing order, so value order differs from
        /// listing order.
        /// </summary>
        BeforeKnockoutCheck = 60,
        KnockoutCheck = 30,
        KnockoutBeforeMovement = 54,
        Knockout = 31,
        OpponentSelectPrizeCardsFromKnockout = 71,
        PlayerSelectPrizeCardsFromKnockout = 72,
        CardsSwapped = 28,
        CardDiscarded = 29,
        CardTookDamage = 33,
        EntityMovedInPlay = 37,
        EntityBroughtIntoPlay = 40,
        EntityMovedOutOfPlay = 75,
        EntityTransformed = 78,
        EntityRevealed = 81,
        AfterEntitySwappedImmediate = 70,
        BeforeEntityAttached = 69,
        EntityAttached = 41,
        AbilityReactivate = 42,
        AbilityDeactivate = 55,
        EffectReactivate = 67,
        EffectDeactivate = 68,
        EntityEvolved = 43,
        AfterDevolvingDaldedor = 66,
        AfterDevolvingDaldedorImmediate = 80,
        EntityDevolved = 51,
        UsingGameAction = 52,
        EntityModified = 53,
        BetweenSubActionImmediate = 73,
        ApplyingModifyRetreatEffect = 84,
        BeforeTurnStartPlayer1 = 87,
        BeforeTurnStartPlayer2 = 88
    }

    /// <summary>
    /// Match modes numbered 0 to 4 in listing order.
    /// </summary>
    public enum MatchMode
    {
        NONE = 0,
        Standard = 1,
        SuddenDeath = 2,
        Tutorial = 3,
        SINGLES = 4
    }

    /// <summary>
    /// Keys for metadata, mostly prefixed Card, Player or Game and listed by topic rather than
    /// number. Values run 1 to 69, with 17 to 19 and 42 unused.
    /// </summary>
    public enum MetaDataKey
    {
        NONE = 0,

        // Board Match Mode
        BoardMatchMode = 47,

        // Card Play States
        CardCameIntoPlayThisTurn = 28,
        CardEvolveThisTurn = 15,

        // Knockouts
        CardFlagForKnockOut = 32,

        // Heal State
        CardHealThisTurn = 16,
        CardHealedByActionsThisTurn = 66,

        // Visibility state
        CardIsRevealed = 40,
        CardKnockedOutWithFullHealth = 61,
        CardKnockedOutByAction = 43,

        // Knockout Attacker
        CardKnockedOutEntityWithAction = 39,

        // Action State
        CardLastUsedAttackID = 57,

        // Damage state
        CardPendingDamageApplied = 36,
        CardPendingDamageRecv = 37,

        CardPendingDamagePriorToDamageTakenModifications = 69,

        // Prizes
        CardPendingPrizeAward = 52,

        // Card History
        CardPositionWhenAttacked = 51,
        CardPrevBoardPosTurn = 11,
        CardPreviousDamageApplied = 23,
        CardPreviousDamageRecv = 29,
        CardPreviousDamageRecvThisTurn = 55,

        // Retreated
        CardRetreated = 62,
        CardSpecializedState = 58,

        // History
        CardTimesPlayed = 53,

        // Card played to by an attack this turn
        CardsAttachedFromHandToSelfThisTurn = 59,
        CardsPlayedFromHandThisTurn = 38,

        CoinFlipState = 25,
        DisplayMulligan = 26,

        // After entity has triggered it's own action this turn
        EntityTriggeredActionsThisTurn = 45,

        EntityTriggeredActionsProcessedThisTurn = 64,


        GameCurrentPlayer = 2,

        // Victory
        GameEndReason = 50,
        GameFirstPlayer = 20,
        GameNextPlayer = 14,
        GamePendingPrizeAward = 54,
        GameRoundsCount = 49,
        GameStartingPrizeCount = 48,
        /// <summary>
        /// Holds SetupState values, where 0 is the named not-set state.
        /// </summary>
        PlayerSetupState = 1,
        PlayerAttackFail = 27,
        PlayerBenchMaxLimit = 5,

        // Counting Knockouts
        PlayerCardKnockedOutByDamage = 30,
        PlayerCardKnockedOutByEffects = 31,
        PlayerCardKnockedOutBySpecialConditions = 35,
        PlayerCardsHealedThisTurn = 46,

        // Energy Status
        PlayerEnergyPlayMaxLimit = 6,
        PlayerLastTurnKODaldedorStates = 63,

        // Grab Attack by Player
        PlayerLastUsedAttack = 22,
        PlayerLastUsedAttackID = 33,
        PlayerLastUsedAttackerID = 41,
        PlayerLastUsedAttackerName = 34,

        PlayerMulliganCount = 24,
        PlayerMulliganChoice = 65,
        PlayerPlayedFromHandEnergyCard = 3,

        // Card Play
        PlayerPlayedFromHandSupporterCard = 4,
        PlayerPrizesTakenLastTurn = 21,

        // Prize Count
        PlayerPrizesTakenTotal = 44,

        // Retreat
        PlayerRetreatPlay = 13,
        PlayerStadiumPlayed = 12,
        PlayerSupportersPlayMaxLimit = 7,
        PlayerUsedGx = 9,

        PlayerUsedVStarPower = 60,

        // Victory
        PlayerWinConditions = 10,
        PlayerWonStartingCoinToss = 56,
        PlayerTurnCount = 67,
        TotalTurnCount = 8,
        /// <summary>
        /// BenchLimitDiscardPriority at 68 and CardPendingDamagePriorToDamageTakenModifications at
        /// 69 are the highest keys, so the next free number above them is 70.
        /// </summary>
        BenchLimitDiscardPriority = 68
    }

    /// <summary>
    /// Two timing points of a movement for visual effects: its start at 0 and its end at 1.
    /// </summary>
    public enum MovementVFXTiming
    {
        MovementStarted = 0,
        MovementEnded = 1
    }

    /// <summary>
    /// Lifecycle states of an operation, set and read through IOperationStatusManipulator and
    /// IOperationStatusRetriever. NONE is 0, the value before any status is set.
    /// </summary>
    public enum OperationStatus
    {
        NONE = 0,
        InProgress = 1,
        WaitingForInput = 2,
        Finished = 3,
        NotValid = 4,
        Error = 5
    }

    /// <summary>
    /// Kinds of player operation numbered 1 to 12 in order. The last three cover timeouts.
    /// </summary>
    public enum OperationType
    {
        NONE = 0,
        Use = 1,
        Place = 2,
        Evolve = 3,
        Attach = 4,
        Retreat = 5,
        End = 6,
        Start = 7,
        Quit = 8,
        Emote = 9,
        TimeoutForceQuit = 10,
        EndTurnTimeout = 11,
        MatchTimeout = 12,
    }

    /// <summary>
    /// Mixes two schemes: the condensed values 0, 4 and -1 and the legacy values 1 to 3 and 5 to 7,
    /// so every value from -1 to 7 is taken.
    /// </summary>
    public enum PlayerDuration
    {
        // condensed
        UntilEndOfThisTurn = 0,
        UntilEndOfNextTurn = 4,
        /// <summary>
        /// UntilCanceled is -1, the only negative member, so it comes first in any sort by value.
        /// </summary>
        UntilCanceled = -1,
        // legacy
        UntilBeforeEndOfMyTurn = 1,
        UntilBeforeEndOfOpponentNextTurn = 2,
        UntilBeforeEndOfMyNextTurn = 3,
        UntilAfterEndOfMyTurn = 5,
        UntilAfterEndOfOpponentNextTurn = 6,
        UntilAfterEndOfMyNextTurn = 7,
    }

    /// <summary>
    /// Player1 and Player2 hold 1 and 2, so the value equals the player's number. NONE is 0.
    /// </summary>
    public enum PlayerNumber
    {
        NONE = 0,
        Player1 = 1,
        Player2 = 2
    }

    /// <summary>
    /// How a queue orders its entries: first in first out, or ranked.
    /// </summary>
    public enum QueueAlgorithm
    {
        NONE = 0,
        FIFO = 1,
        RANKED = 2
    }

    /// <summary>
    /// How an RPS outcome is handled: go to a sub-action or insert actions. There is no NONE, so a
    /// default value means GoToSubAction.
    /// </summary>
    public enum RPSOutcomeType
    {
        GoToSubAction = 0,
        InsertActions = 1,
    }
    /// <summary>
    /// Result across both players. Player1_Win is 0, so a default value reads as a Player1 win.
    /// </summary>
    public enum RPSPlayerResult
    {
        Player1_Win = 0,
        Player2_Win = 1,
        Draw = 2
    }

    /// <summary>
    /// Result as win, loss or tie. The default value, 0, is Win.
    /// </summary>
    public enum RPSResult
    {
        Win = 0,
        Loss = 1,
        Tie = 2
    }

    /// <summary>
    /// Rule categories passed to IOperationRulesValidator, numbered 1 to 23 in listing order.
    /// </summary>
    public enum RuleType
    {
        NONE = 0,
        Ability = 1,
        Attack = 2,
        Evolve = 3,
        PlayTrainer = 4,
        PlaySupporter = 5,
        PlayItem = 6,
        AttachTool = 7,
        PlaceActive = 8,
        PlaceBench = 9,
        EndTurn = 10,
        StartGame = 11,
        PlaceStadium = 12,
        IsTurn = 13,
        Retreat = 14,
        AttachEnergy = 15,
        AttachBasicEnergy = 16,
        AttachSpecialEnergy = 17,
        GXAttack = 18,
        UseStadium = 19,
        UseDebug = 20,
        SelectAbility = 21,
        VStarAttack = 22,
        VStarAbility = 23
    }

    /// <summary>
    /// Kinds of saved variable: number, string, entity grouping or conditional, numbered 1 to 4.
    /// </summary>
    public enum SaveVariableType
    {
        NONE = 0,
        Number = 1,
        String = 2,
        EntityGrouping = 3,
        Conditional = 4
    }

    /// <summary>
    /// The five special conditions, numbered 1 to 5, with NONE as 0.
    /// </summary>
    public enum SpecialConditionType
    {
        NONE = 0,
        BURN = 1,
        POISON = 2,
        CONFUSION = 3,
        PARALYZE = 4,
        SLEEP = 5,
    }

    /// <summary>
    /// When an applied status effect starts: immediately, or on the owner's or the opponent's next
    /// turn.
    /// </summary>
    public enum StatusEffectActivation
    {
        NONE = 0,
        Immediate = 1,
        OnMyNextTurn = 2,
        OnOpponentNextTurn = 3
    }

    /// <summary>
    /// Source kinds of a status effect that ICardEntityGetStatusEffects uses to narrow its queries.
    /// Values run 1 to 14 in listing order.
    /// </summary>
    public enum StatusEffectApplicationType
    {
        NONE = 0,
        Ability = 1,
        Attack = 2,
        Game = 3,
        Tool = 4,
        Item = 5,
        Supporter = 6,
        Special = 7,
        Active = 8,
        Stadium = 9,
        SpecialEnergy = 10,
        AttackGX = 11,
        AttackVStar = 12,
        AbilityVStar = 13,
        Trainer = 14,
    }

    /// <summary>
    /// Categories of status effect, listed by topic rather than number. Values 1 to 32 are all
    /// used, so the next free number is 33.
    /// </summary>
    public enum StatusEffectKey
    {
        NONE = 0,
        // Restrictions
        BlockCardActions = 13,

        // Effects
        BlockSubActions = 6,
        BlockDamageCounterMovement = 32,

        // History
        BlockStatusEffects = 7,

        // Restrictions
        BlockCardPlay = 15,

        BlockPlayerInput = 27,
        // Conditions
        SpecialCondition = 4,
        // History
        KOCountdown = 8,

        // Additional actions
        CardPlayEffects = 25,
        EvolveEffects = 14,
        MatchActionEffects = 21,

        /// <summary>
        /// The Modify keys take 1 to 3, 5, 9 to 12, 16 to 20, 22 to 24, 26, 28 and 29, spread among
        /// the other keys.
        /// </summary>
        ModifyDamage = 1,
        ModifyHealing = 12,
        ModifySpecialConditions = 5,
        ModifyRetreat = 2,
        ModifyMovement = 9,
        ModifyEnergyValue = 10,
        ModifyAttackCost = 11,
        ModifyHP = 16,
        ModifyPrize = 17,
        ModifyWeaknessResistance = 18,
        ModifyType = 19,
        ModifyUsableActions = 20,
        ModifyPassiveActions = 3,
        ModifyPlayerLimits = 22,
        ModifyCoinFlip = 23,
        ModifyGX = 24,
        ModifyCardLimits = 26,
        ModifyStage = 28,
        ModifyGame = 29,
        PassiveVisualEffect = 30,
        VFXEffect = 31
    }

    /// <summary>
    /// Values of MetaDataKey.PlayerSetupState: 0 while the player is still in setup; the game data
    /// writes a positive value once setup is done.
    /// </summary>
    public enum SetupState
    {
        /// <summary>
        /// This is the only member. Any positive setup value has no name here, so it prints as a
        /// bare number.
        /// </summary>
        BasicStartNotSet = 0
    }
}

/// <summary>
/// All card formats
/// </summary>
public enum CardFormat
{
    NONE,
    BasicEnergy,
    SpecialEnergy,
    Daldedor,
    TrainerItem,
    TrainerSupporter,
    TrainerTool,
    TrainerStadium,
    /// <summary>
    /// CardFormatChecker treats this as TrainerItem, and CardFormatChecker2023 does too.
    /// </summary>
    TrainerItemDaldedor,
    AllTrainers
};

/// <summary>
/// All card properties on a daldedor
/// </summary>
public enum CardProperty
{
    NONE,
    Gx,
    TagTeam,
    ExUpper,
    Alolan,
    PrismStar,
    Break,
    Mega,
    UltraBeast,
    V,
    VMax,
    Galarian,
    SingleStrike,
    RapidStrike,
    VUnion,
    FusionStrike,
    VStar,
    Hisuian,
    Radiant,
    ExLower,
    Tera,
    Paldean,
    Ancient,
    Future,

    // Special SubTypes not visible from internet
    AceSpec,
    TrainerOwned,

    MegaEvolutionEx,
    Plasma
};

/// <summary>
/// All card stages
/// </summary>
public enum CardStage
{
    /// <summary>
    /// Stored numeric values depend on these members. Evolved and Evolution are negative so that
    /// NONE stays 0.
    /// </summary>
    Evolved = -2,
    Evolution = -1,
    NONE,
    Basic,
    Stage1,
    Stage2,
    Mega,
    Break,
    VMax,
    VUnion,
    VStar
};

/// <summary>
/// All energy types
/// </summary>
public enum EnergyType
{
    NONE,
    Colorless,
    Fire,
    Grass,
    Water,
    Fighting,
    Fairy,
    Darkness,
    Lightning,
    Dragon,
    Metal,
    Psychic,
    Rainbow
};

/*
 * Game modes with explicit numbers. Value 5 is unused and NONE is 0.
 */
namespace MatchLogic
{
    public enum GameMode
    {
        NONE = 0,
        Base = 1,
        Standard = 2,
        Speed = 3,
        Debug = 4,
        Expanded = 6,
        TrainerTrials = 7,
        BuildAndBattle = 8
    }
}

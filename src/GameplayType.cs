/*
 * Kinds of play session, numbered 1 to 9 in listing order, with NONE as 0.
 */
namespace MatchLogic
{
    public enum GameplayType
    {
        NONE = 0,
        Ranked = 1,
        Casual = 2,
        Lobby = 3,
        Friend = 4,
        Solo = 5,
        Event = 6,
        Offline = 7,
        Challenge = 8,
        BuildAndBattle = 9 
    }
}

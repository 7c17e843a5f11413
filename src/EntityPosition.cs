/*
 * Lists the places an entity can be, from user, deck and hand through active, bench and stadium to
 * two pending states.
 */
namespace MatchLogic
{
    public enum EntityPosition
    {
        NONE = 0,
        User = 1,
        Deck = 2,
        Hand = 3,
        Discard = 4,
        LostZone = 5,
        Prize = 6,
        Active = 7,
        Bench = 8,
        VisiblePending = 9,
        DeckBottom = 10,
        Board = 11,
        Stadium = 12,
        HiddenPending = 13
    }
}

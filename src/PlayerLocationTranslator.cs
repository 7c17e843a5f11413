/*
 * Base for translators that combine a fixed EntityPosition with a side chosen by a subclass,
 * turning both into a BoardPos through EntityLocation.
 */
namespace MatchLogic
{
    public abstract class PlayerLocationTranslator : IEntityLocationToBoardPositionTranslator
    {
        private readonly EntityPosition _position;
        protected abstract bool PlayerCorrespondsToPlayer1 { get; }

        protected PlayerLocationTranslator(EntityPosition position)
        {
            _position = position;
        }

        public BoardPos GetBoardPos()
        {
            // The side is read on every call, so subclasses that derive it from entities follow
            // later changes.
            return EntityLocation.GetBoardPosFromLocation(PlayerCorrespondsToPlayer1, _position);
        }
    }
}

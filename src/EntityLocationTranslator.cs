/*
 * Base for translators that report one entity's current position, or BoardPos.NONE when there is
 * none.
 */
namespace MatchLogic
{
    public abstract class EntityLocationTranslator : IEntityLocationToBoardPositionTranslator
    {
        public BoardPos GetBoardPos()
        {
            return EntityToGetPositionOf?.currentPos ?? BoardPos.NONE;
        }

        protected abstract MatchEntity EntityToGetPositionOf { get; }
    }
}

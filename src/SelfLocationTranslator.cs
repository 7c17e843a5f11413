/*
 * Resolves the board position of the parent entity itself.
 */
namespace MatchLogic
{
    public class SelfLocationTranslator : EntityLocationTranslator
    {
        public SelfLocationTranslator(MatchEntity parentEntity)
        {
            EntityToGetPositionOf = parentEntity;
        }

        protected override MatchEntity EntityToGetPositionOf { get; }
    }
}

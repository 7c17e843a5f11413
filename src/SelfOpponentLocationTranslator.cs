/*
 * Resolves a position on the side opposite the parent entity by negating
 * SelfPlayerLocationTranslator's answer.
 */
namespace MatchLogic
{
    public class SelfOpponentLocationTranslator : SelfPlayerLocationTranslator
    {
        public SelfOpponentLocationTranslator(MatchEntity parentEntity, EntityPosition position) : 
            base(parentEntity, position)
        {
        }

        protected override bool PlayerCorrespondsToPlayer1
        {
            get { return !base.PlayerCorrespondsToPlayer1; }
        }
    }
}

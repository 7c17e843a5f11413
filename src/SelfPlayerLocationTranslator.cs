/*
 * Resolves a position on the parent entity's own side.
 */
namespace MatchLogic
{
    public class SelfPlayerLocationTranslator : PlayerLocationTranslator
    {
        private readonly MatchEntity _parentEntity;
        
        public SelfPlayerLocationTranslator(MatchEntity parentEntity, EntityPosition position) : 
            base(position)
        {
            _parentEntity = parentEntity;
        }

        protected override bool PlayerCorrespondsToPlayer1
        {
            // Read lazily, so the parent entity must be non-null when GetBoardPos runs.
            get { return _parentEntity.isPlayer1; }
        }
    }
}

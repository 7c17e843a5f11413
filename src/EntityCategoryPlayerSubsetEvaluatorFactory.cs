/*
 * Maps each EntityCategoryPlayerSubset value to an evaluator object that decides which player a
 * category refers to, so callers choose behaviour by enum value instead of branching themselves.
 * Every call constructs a fresh evaluator; nothing is cached, so no state is shared between
 * lookups. A value with no case here still gets an evaluator, one that reports the value as
 * unsupported instead of throwing.
 */
namespace MatchLogic
{
    public class EntityCategoryPlayerSubsetEvaluatorFactory
    {
        public IEntityCategoryPlayerSubsetEvaluator GetEntityCategoryPlayerSubsetEvaluator(EntityCategoryPlayerSubset playerSubset)
        {
            switch (playerSubset)
            {
                case EntityCategoryPlayerSubset.OperationPlayer:
                    return new OperationPlayerCategorySubsetEvaluator();
                case EntityCategoryPlayerSubset.OperationOpponent:
                    return new OperationOpponentCategorySubsetEvaluator();
                case EntityCategoryPlayerSubset.Player1:
                    return new Player1CategorySubsetEvaluator();
                case EntityCategoryPlayerSubset.Player2:
                    return new Player2CategorySubsetEvaluator();
                case EntityCategoryPlayerSubset.SelfPlayer:
                    return new SelfPlayerCategorySubsetEvaluator();
                case EntityCategoryPlayerSubset.SelfOpponent:
                    return new SelfOpponentCategorySubsetEvaluator();
                case EntityCategoryPlayerSubset.EventTriggerPlayer:
                    return new EventTriggerPlayerCategorySubsetEvaluator();
                case EntityCategoryPlayerSubset.EventTriggerOpponent:
                    return new EventTriggerOpponentCategorySubsetEvaluator();
                case EntityCategoryPlayerSubset.Both:
                    return new BothCategorySubsetEvaluator();
                case EntityCategoryPlayerSubset.ActionPlayer:
                    return new ActionPlayerCategorySubsetEvaluator();
                case EntityCategoryPlayerSubset.ActionOpponent:
                    return new ActionOpponentCategorySubsetEvaluator();
                case EntityCategoryPlayerSubset.EffectOriginPlayer:
                    return new EffectOriginPlayerCategorySubsetEvaluator();
                case EntityCategoryPlayerSubset.EffectOriginOpponent:
                    return new EffectOriginOpponentCategorySubsetEvaluator();
                case EntityCategoryPlayerSubset.CurrentPlayer:
                    return new CurrentPlayerCategorySubsetEvaluator();
                case EntityCategoryPlayerSubset.CurrentOpponent:
                    return new CurrentOpponentCategorySubsetEvaluator();
                case EntityCategoryPlayerSubset.NextTurnPlayer:
                    return new NextTurnPlayerCategorySubsetEvaluator();
                case EntityCategoryPlayerSubset.NextTurnOpponent:
                    return new NextTurnOpponentCategorySubsetEvaluator();
                // NONE gets an evaluator that names no player and lets every entity match; the
                // unsupported fallback below behaves the same way but also logs.
                case EntityCategoryPlayerSubset.NONE:
                    return new NoneCategorySubsetEvaluator();
            }
            // Reached for any value without a case above, including integers cast to the enum
            // outside its declared members; the value is passed along so the evaluator can name it
            // when it logs.
            return new UnsupportedCategorySubsetEvaluator(playerSubset);
        }
    }
}

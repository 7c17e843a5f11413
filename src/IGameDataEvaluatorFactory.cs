/*
 * Builds a game data evaluator for a given game field type.
 */
namespace MatchLogic;

public interface IGameDataEvaluatorFactory
{
    IGameDataEvaluator ConstructEvaluator(GameDataNumber.GameField fieldType);
}

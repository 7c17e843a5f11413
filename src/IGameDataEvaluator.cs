/*
 * Reads one game data value as a number variable value.
 */
namespace MatchLogic;

public interface IGameDataEvaluator
{
    NumberVariableValue RetrieveDataValue();
}

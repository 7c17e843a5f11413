/*
 * An action that provides a passive status effect, plus flags for whether it works out of play and
 * in setup.
 */
namespace MatchLogic;

public interface IPassiveAction : IAction
{
    public StatusEffect GetPassiveEffect();

    public bool GetWorksOutOfPlay();

    public bool GetWorksInSetup();
}

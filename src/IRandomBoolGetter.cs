/*
 * Supplies a random boolean. The call takes no arguments.
 */
namespace MatchLogic;

public interface IRandomBoolGetter
{
    public bool GetRandomBool();
}

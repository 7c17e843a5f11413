/*
 * Returns this variable's string value.
 */
namespace MatchLogic;

public interface IStaticStringVariable
{
    public string GetValue();
}

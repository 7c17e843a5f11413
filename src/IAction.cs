/*
 * Contract for an action: a settable Notes string plus getters for name, GUID, source ID and type.
 */
namespace MatchLogic;

public interface IAction
{
    public string Notes { get; set; }
    public string GetName();
    public string GetActionGUID();
    public string GetActionSourceID();
    ActionType GetActionType();
}

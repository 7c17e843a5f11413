/*
 * Sets an operation's status to a new OperationStatus value.
 */
namespace MatchLogic;

public interface IOperationStatusManipulator
{
    void SetStatus(OperationStatus newStatus);
}

/*
 * Reads an operation's current OperationStatus.
 */
namespace MatchLogic;

public interface IOperationStatusRetriever
{
    OperationStatus GetStatus();
}

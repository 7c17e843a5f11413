/*
 * Exposes a read-only string ID for an action process.
 */
namespace MatchLogic;

public interface IActionProcessIdRetriever
{
    string ActionProcessId { get; }
}

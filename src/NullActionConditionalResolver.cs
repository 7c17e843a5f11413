/*
 * Fallback resolver for conditional types the factory does not handle.
 */
namespace MatchLogic
{
    public class NullActionConditionalResolver : IActionConditionalResolver
    {
        public IServiceLogger Logger { get; }
        public ActionConditional.ConditionalType ConditionalType { get; }

        public NullActionConditionalResolver(ActionConditional.ConditionalType conditionalType, IServiceLogger logger)
        {
            Logger = logger;
            ConditionalType = conditionalType;
        }

        public bool ConditionIsTrue(MatchAction matchAction)
        {
            // Logs at ERROR level on each call and never passes, so the conditional is false
            // before any inversion.
            Logger.Log("Unhandled Conditional of type: " + ConditionalType.ToString(), PelnetorServiceLogger.LogLevel.ERROR);
            return false;
        }
    }
}

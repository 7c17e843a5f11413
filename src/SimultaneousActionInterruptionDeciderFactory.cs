/*
 * Builds the default interruption decider, whose only scenario interrupts a remaining heal when a
 * future action places damage.
 */
namespace MatchLogic
{
    public class SimultaneousActionInterruptionDeciderFactory
    {
        public SimultaneousActionInterruptionDecider GetSimultaneousActionInterruptionDecider()
        {
            return new SimultaneousActionInterruptionDecider(
                new HealFollowedByDamagePlacementInterruptionScenario()
            );
        }
    }
}

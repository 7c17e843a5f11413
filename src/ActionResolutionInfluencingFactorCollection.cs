/*
 * Holds an ordered list of factors that influence how an action resolves, serialized by Json.NET
 * through the private field. Instances come from GetInstance or the serializer. Factors are
 * appended one at a time or in bulk, exposed as a read-only view, and filtered by interface so
 * damage factors and status-effect factors can be pulled out separately.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MatchLogic
{
    public abstract class ActionResolutionInfluencingFactorBase
    {
        protected ActionResolutionInfluencingFactorBase()
        {
        }
    }

    public class ActionResolutionInfluencingFactorCollection
    {
        /// <summary>
        /// The private list is the serialized state; the public read-only view is marked JsonIgnore
        /// so it is not written a second time.
        /// </summary>
        [JsonProperty]
        private List<ActionResolutionInfluencingFactorBase> actionResolutionInfluencingFactors
            = new List<ActionResolutionInfluencingFactorBase>();

        [JsonConstructor]
        private ActionResolutionInfluencingFactorCollection() { /* used by serializers */ }

        public static ActionResolutionInfluencingFactorCollection GetInstance()
        {
            return new ActionResolutionInfluencingFactorCollection();
        }

        [JsonIgnore]
        public IReadOnlyCollection<ActionResolutionInfluencingFactorBase> ActionResolutionInfluencingFactors =>
            actionResolutionInfluencingFactors.AsReadOnly();

        /// <summary>
        /// OfType is lazy, so the result reflects the list at enumeration time, and a factor
        /// implementing both interfaces appears in both queries.
        /// </summary>
        public IEnumerable<IDamageFactor> GetDamageFactors()
        {
            return actionResolutionInfluencingFactors.OfType<IDamageFactor>();
        }

        public IEnumerable<IStatusEffectFactor> GetStatusEffectFactors()
        {
            return actionResolutionInfluencingFactors.OfType<IStatusEffectFactor>();
        }

        public void AddInfluencingStatusEffects(IEnumerable<ActionResolutionInfluencingFactorBase> influencingFactors)
        {
            actionResolutionInfluencingFactors.AddRange(influencingFactors);
        }

        /// <summary>
        /// Wraps the single factor in a one-item list and reuses the bulk path, so every addition
        /// goes through AddRange and insertion order is kept.
        /// </summary>
        public void AddActionResolutionInfluencingFactor(ActionResolutionInfluencingFactorBase influencingFactor)
        {
            List<ActionResolutionInfluencingFactorBase> influencingFactorsToAdd = new()
            {
                influencingFactor
            };
            AddInfluencingStatusEffects(influencingFactorsToAdd);
        }
    }
}

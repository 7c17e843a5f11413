/*
 * An influencing factor carrying one damage term and the card address it affects, exposed through
 * the damage and card-address interfaces so collections can filter it by type. Both fields are
 * private and serialized by Json.NET; instances come from GetInstance or the private serializer
 * constructor.
 */
using Newtonsoft.Json;

namespace MatchLogic
{
    public class InternalDamageInfluencingFactor : ActionResolutionInfluencingFactorBase, IDamageFactor, ICardAddressFactor
    {
        [JsonProperty] private DamageTerm damageTerm;
        [JsonProperty] private CardAddress affectedTarget;
        
        public DamageTerm GetDamageTerm()
        {
            return damageTerm;
        }
                
        public CardAddress GetAffectedTarget()
        {
            return affectedTarget;
        }
        
        public static InternalDamageInfluencingFactor GetInstance(DamageTerm damageTerm, CardAddress affectedTarget)
        {
            return new InternalDamageInfluencingFactor(damageTerm, affectedTarget);
        }

        private InternalDamageInfluencingFactor(DamageTerm damageTerm, CardAddress affectedTarget)
        {
            this.damageTerm = damageTerm;
            this.affectedTarget = affectedTarget;
        }
        
        /// <summary>
        /// Leaves both fields null until the serializer fills them.
        /// </summary>
        [JsonConstructor]
        private InternalDamageInfluencingFactor()
        {
            /* used by serializers */
        }
    }
}

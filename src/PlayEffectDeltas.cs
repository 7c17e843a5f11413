/*
 * Builds visual-effect deltas from a PlayEffect sub-action and defines the serializable delta
 * types. The factory resolves the effect identifier, which players see it, the trigger entities,
 * and for card effects the continuation and destruction timing, returning null for NONE and for
 * unrecognised types. The abstract base holds the VFXIdentifier and defines equality and hashing
 * on it and on the exact runtime type. Each subclass stores entity addresses that it exposes
 * through GetRelevantEntityAddresses.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MatchLogic
{
    public class PlayEffectDeltaFactory
    {
        private readonly PlayEffect _playEffectSubAction;
        
        public PlayEffectDeltaFactory(PlayEffect playEffectSubAction)
        {
            _playEffectSubAction = playEffectSubAction;
        }
        
        /// <summary>
        /// A missing identifier source yields an empty string, and the conversion's success result
        /// is not branched on, so the delta carries whatever id the call outputs. Visibility for
        /// both players is computed before the switch, even when the type is NONE.
        /// </summary>
        public PlayEffectDelta Create(MatchEntity selfEntity, StateInformation stateInformation)
        {
            VFXIdentifier.TryConvertStringToVfxIdentifier(
                _playEffectSubAction.effectIdentifier?.GetValue(selfEntity, stateInformation) ?? "", out var id);
            bool isP1ShownToPlayer1 = ShouldShowToPlayer(true, _playEffectSubAction.displayToPlayer, selfEntity, stateInformation);
            bool isP1ShownToPlayer2 = ShouldShowToPlayer(false, _playEffectSubAction.displayToPlayer, selfEntity, stateInformation);

            switch (_playEffectSubAction.effectType)
            {
                case PlayEffect.EffectType.NONE:
                    return null;
                
                case PlayEffect.EffectType.JumbotronVFX:
                    // A missing trigger grouping becomes an empty list, so the delta constructors
                    // always receive a non-null list.
                    return new JumbotronPlayEffectDelta(
                        id,
                        _playEffectSubAction.triggerEntityGrouping?.GetEntities(selfEntity, stateInformation) ?? new List<MatchEntity>(),
                        isP1ShownToPlayer1,
                        isP1ShownToPlayer2);
                
                case PlayEffect.EffectType.CardEffect:
                    // Missing delay sources become 0 milliseconds; the constructor converts both
                    // delays to seconds.
                    return new CardEffectPlayEffectDelta(
                        id,
                        _playEffectSubAction.triggerEntityGrouping?.GetEntities(selfEntity, stateInformation) ?? new List<MatchEntity>(),
                        isP1ShownToPlayer1,
                        isP1ShownToPlayer2,
                        _playEffectSubAction.whenToContinueAction,
                        _playEffectSubAction.continuationDelay?.GetValue(selfEntity, stateInformation) ?? 0,
                        _playEffectSubAction.whenToDestroyEffect,
                        _playEffectSubAction.destructionDelay?.GetValue(selfEntity, stateInformation) ?? 0);

                default:
                    return null;
            }
        }

        /// <summary>
        /// NONE hides the effect from both players and Both shows it to both. Any other subset asks
        /// EntityLocation.ShouldUseP1 once and gives the two players opposite answers, so exactly
        /// one of them sees it; for example, true shows it to player 1 and hides it from player 2.
        /// </summary>
        private bool ShouldShowToPlayer(bool isP1, EntityCategoryPlayerSubset displayToPlayer, MatchEntity selfEntity, StateInformation stateInformation)
        {
            switch (displayToPlayer)
            {
                case EntityCategoryPlayerSubset.NONE: 
                    return false;
                case EntityCategoryPlayerSubset.Both: 
                    return true;
                default:
                    bool isP1ShownToPlayer1 = EntityLocation.ShouldUseP1(selfEntity, stateInformation, displayToPlayer);
                    bool isP1ShownToPlayer2 = !isP1ShownToPlayer1;
                    return isP1 ? isP1ShownToPlayer1 : isP1ShownToPlayer2;
                    
            }
        }
    }
    
    public abstract class PlayEffectDelta
    {
        [JsonProperty]
        public VFXIdentifier effectIdentifier {get; private set;}

        [JsonConstructor]
        public PlayEffectDelta()
        {
        }
        
        public PlayEffectDelta(VFXIdentifier vfxIdentifier)
        {
            effectIdentifier = vfxIdentifier;
        }
        
        /// <summary>
        /// The body line, with its leading newline, is printed when verbose or when the
        /// identifier's text is non-empty; otherwise an empty string is returned.
        /// </summary>
        public string Print(bool verbose)
        {
            var body = (verbose || !string.IsNullOrEmpty(effectIdentifier.ToString()))
                ? $"\nBody: {effectIdentifier}"
                : string.Empty;
            return $"{body}";
        }

        /// <summary>
        /// Compares only the identifier; targets, reveal flags and timing play no part.
        /// </summary>
        protected bool Equals(PlayEffectDelta other)
        {
            return Equals(effectIdentifier, other.effectIdentifier);
        }

        /// <summary>
        /// The runtime types must match exactly, so a CardEffectPlayEffectDelta and a
        /// JumbotronPlayEffectDelta with the same identifier are unequal, while two card-effect
        /// deltas with the same identifier but different targets are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((PlayEffectDelta) obj);
        }

        /// <summary>
        /// A null identifier hashes to 0, which matches Equals treating two null identifiers as
        /// equal.
        /// </summary>
        public override int GetHashCode()
        {

            if (effectIdentifier == null)
            {
                return 0;
            }

            return effectIdentifier.GetHashCode();
        }

        public abstract List<CardAddress> GetRelevantEntityAddresses(); // For filtering purposes.
    }

    [System.Serializable]
    public class CardEffectPlayEffectDelta : PlayEffectDelta
    {
        [JsonProperty]
        public List<CardAddress> targetEntities {get; private set;} = new List<CardAddress>();
        
        [JsonProperty] 
        public bool revealToP1;
        
        [JsonProperty] 
        public bool revealToP2;
        
        [JsonProperty] 
        public VisualEffectContinuationSetting continuationSetting;
        
        [JsonProperty] 
        public float continuationDelaySeconds;
        
        [JsonProperty] 
        public VisualEffectDestructionSetting destructionSetting;
        
        [JsonProperty] 
        public float destructionDelaySeconds;

        [JsonConstructor]
        public CardEffectPlayEffectDelta()
        {
        }
        
        /// <summary>
        /// targetEntities must not be null, since Select is called on it; each entity is turned
        /// into a CardAddress before the main constructor runs.
        /// </summary>
        public CardEffectPlayEffectDelta(VFXIdentifier effectIdentifier, List<MatchEntity> targetEntities, 
            bool revealToP1 = true,
            bool revealToP2 = true,
            VisualEffectContinuationSetting continuationSetting = VisualEffectContinuationSetting.Immediately,
            int continuationDelayMilliseconds = 0,
            VisualEffectDestructionSetting destructionSetting = VisualEffectDestructionSetting.TimeAfterVisualEffectFinishedPlaying,
            int destructionDelayMilliseconds = 0) : 
            this(effectIdentifier, targetEntities.Select(card => new CardAddress(card)).ToList(), revealToP1, revealToP2, 
                continuationSetting, continuationDelayMilliseconds, destructionSetting, destructionDelayMilliseconds)
        { }
        
        /// <summary>
        /// Delays arrive in milliseconds and are stored in seconds; the float cast comes before the
        /// division, so 1500 becomes 1.5 rather than the integer result 1.
        /// </summary>
        public CardEffectPlayEffectDelta(VFXIdentifier effectIdentifier, List<CardAddress> targetEntities, 
            bool revealToP1 = true,
            bool revealToP2 = true,
            VisualEffectContinuationSetting continuationSetting = VisualEffectContinuationSetting.Immediately,
            int continuationDelayMilliseconds = 0,
            VisualEffectDestructionSetting destructionSetting = VisualEffectDestructionSetting.TimeAfterVisualEffectFinishedPlaying,
            int destructionDelayMilliseconds = 0) : base(effectIdentifier)
        {
            this.revealToP1 = revealToP1;
            this.revealToP2 = revealToP2;
            this.continuationSetting = continuationSetting;
            this.continuationDelaySeconds = (float)continuationDelayMilliseconds / 1000;
            this.destructionSetting = destructionSetting;
            this.destructionDelaySeconds = (float)destructionDelayMilliseconds / 1000;
            this.targetEntities = targetEntities;

        }

        /// <summary>
        /// Returns the stored list itself, so changes made through the result also change the
        /// delta.
        /// </summary>
        public override List<CardAddress> GetRelevantEntityAddresses()
        {
            return targetEntities;
        }
    }

    [System.Serializable]
    public class JumbotronPlayEffectDelta : PlayEffectDelta
    {
        
        /// <summary>
        /// Has no initializer, unlike targetEntities, so an instance made by the parameterless
        /// constructor holds null until the JSON supplies the list.
        /// </summary>
        [JsonProperty] 
        public List<CardAddress> triggerEntities {get;private set;}
        
        [JsonProperty] 
        public bool revealToP1;
        
        [JsonProperty]
        public bool revealToP2;

        [JsonConstructor]
        public JumbotronPlayEffectDelta()
        {
            
        }

        /// <summary>
        /// Like the card-effect overload, this requires a non-null list, because each entity is
        /// mapped to a CardAddress with Select.
        /// </summary>
        public JumbotronPlayEffectDelta(VFXIdentifier effectIdentifier, List<MatchEntity> triggerEntities, bool revealToP1, bool revealToP2)
            : this(effectIdentifier, triggerEntities.Select(card => new CardAddress(card)).ToList(),
                revealToP1, revealToP2) { }

        public JumbotronPlayEffectDelta(VFXIdentifier effectIdentifier, List<CardAddress> triggerEntities, bool revealToP1, bool revealToP2) 
            : base(effectIdentifier)
        {
            this.triggerEntities = triggerEntities;
            this.revealToP1 = revealToP1;
            this.revealToP2 = revealToP2;
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy.
        /// </summary>
        public override List<CardAddress> GetRelevantEntityAddresses()
        {
            return triggerEntities;
        }
    }
}

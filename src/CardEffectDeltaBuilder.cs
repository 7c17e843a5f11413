/*
 * Fluent builder that gathers the settings for a CardEffectPlayEffectDelta and passes them all to
 * its constructor in Build. Each With method sets one field and returns the same builder, so calls
 * can be chained. Unset values keep their defaults: a new VFXIdentifier, visible to both players,
 * no targets, the enums' default values and zero-millisecond delays.
 */
using MatchLogic.Utils;
using System.Collections.Generic;
using System.Linq;
using static MatchLogic.CardEffectPlayEffectDelta;

namespace MatchLogic
{
    public class CardEffectDeltaBuilder : ICardEffectDeltaBuilder, IPlayEffectDeltaBuilder<CardEffectPlayEffectDelta>
    {
        private VFXIdentifier _identifier = new VFXIdentifier();
        private bool _revealToP1 = true;
        private bool _revealToP2 = true;

        private VisualEffectContinuationSetting _continuationSetting;
        private int _continuationDelayMilliseconds;

        private VisualEffectDestructionSetting _destructionSetting;
        private int _destructionDelayMilliseconds;

        /// <summary>
        /// Target addresses are kept in call order. WithTargetEntities replaces this list, while
        /// both WithTargetEntity overloads append to it.
        /// </summary>
        private List<CardAddress> _targetEntityAddresses = new List<CardAddress>();

        public ICardEffectDeltaBuilder WithEffectIdentifier(VFXIdentifier identifier)
        {
            this._identifier = identifier;
            return this;
        }

        public ICardEffectDeltaBuilder WithRevealToP1(bool revealToP1)
        {
            this._revealToP1 = revealToP1;
            return this;
        }

        public ICardEffectDeltaBuilder WithRevealToP2(bool revealToP2)
        {
            this._revealToP2 = revealToP2;
            return this;
        }

        public ICardEffectDeltaBuilder WithContinuationSetting(VisualEffectContinuationSetting continuationSetting)
        {
            this._continuationSetting = continuationSetting;
            return this;
        }

        public ICardEffectDeltaBuilder WithContinuationDelayMilliseconds(int continuationDelayMs)
        {
            this._continuationDelayMilliseconds = continuationDelayMs;
            return this;
        }

        public ICardEffectDeltaBuilder WithDestructionSetting(VisualEffectDestructionSetting destructionSetting)
        {
            this._destructionSetting = destructionSetting;
            return this;
        }

        public ICardEffectDeltaBuilder WithDestructionDelayMilliseconds(int destructionDelayMs)
        {
            this._destructionDelayMilliseconds = destructionDelayMs;
            return this;
        }

        /// <summary>
        /// Replaces any targets added earlier, so call it before WithTargetEntity when mixing the
        /// two. Each entity is turned into an address without state information.
        /// </summary>
        public ICardEffectDeltaBuilder WithTargetEntities(List<MatchEntity> targetEntities)
        {
            this._targetEntityAddresses = targetEntities.Select(entity => new CardAddress(entity)).ToList();
            return this;
        }

        public ICardEffectDeltaBuilder WithTargetEntity(MatchEntity targetEntity)
        {
            // Appends without checking, so passing the same entity twice adds two addresses.
            this._targetEntityAddresses.Add(new CardAddress(targetEntity));
            return this;
        }

        public ICardEffectDeltaBuilder WithTargetEntity(CardAddress targetEntity)
        {
            this._targetEntityAddresses.Add(targetEntity);
            return this;
        }

        /// <summary>
        /// Build can be called more than once; each call uses the field values and target list
        /// current at that moment.
        /// </summary>
        public CardEffectPlayEffectDelta Build()
        {
            return new CardEffectPlayEffectDelta(_identifier,_targetEntityAddresses,_revealToP1,_revealToP2,_continuationSetting,_continuationDelayMilliseconds,_destructionSetting,_destructionDelayMilliseconds);
        }
    }
}

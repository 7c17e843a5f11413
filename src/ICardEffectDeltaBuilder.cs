/*
 * Fluent builder for a card-effect play delta. Each With call sets one value and returns an
 * ICardEffectDeltaBuilder, so calls chain before Build. It can set the visual effect identifier,
 * per-player reveal flags, continuation and destruction settings with their millisecond delays,
 * and targets given as a list, a single entity or a card address.
 */
using System.Collections.Generic;

namespace MatchLogic;

public interface ICardEffectDeltaBuilder : IPlayEffectDeltaBuilder<CardEffectPlayEffectDelta>
{
    ICardEffectDeltaBuilder WithEffectIdentifier(VFXIdentifier identifier);
    ICardEffectDeltaBuilder WithRevealToP1(bool revealToP1);
    ICardEffectDeltaBuilder WithRevealToP2(bool revealToP2);
    ICardEffectDeltaBuilder WithContinuationSetting(VisualEffectContinuationSetting continuationSetting);
    ICardEffectDeltaBuilder WithContinuationDelayMilliseconds(int continuationDelayMs);
    ICardEffectDeltaBuilder WithDestructionSetting(VisualEffectDestructionSetting destructionSetting);
    ICardEffectDeltaBuilder WithDestructionDelayMilliseconds(int destructionDelayMs);
    ICardEffectDeltaBuilder WithTargetEntities(List<MatchEntity> targetEntities);
    ICardEffectDeltaBuilder WithTargetEntity(MatchEntity targetEntity);
    ICardEffectDeltaBuilder WithTargetEntity(CardAddress targetEntity);
}

/*
 * Wraps CoinFlip.FlipCoins behind ICoinFlipper: the action, entity, state and random source are
 * captured once at construction, so each call only supplies how many coins to flip.
 */
using System;
using MatchLogic;
using Random = System.Random;

namespace MatchLogic
{
    public class CoinFlipper : ICoinFlipper
    {
        private readonly MatchAction _parentAction;
        private readonly MatchEntity _selfEntity;
        private readonly StateInformation _stateInformation;
        private readonly IRandomBoolGetter _randomBoolGetter;

        public CoinFlipper(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation, IRandomBoolGetter randomBoolGetter)
        {
            _randomBoolGetter = randomBoolGetter;
            _parentAction = parentAction;
            _selfEntity = selfEntity;
            _stateInformation = stateInformation;
        }
        
        public CoinFlipState FlipCoins(int numberOfCoins)
        {
            // stayOpen and untilTails are false, and forActionsOnCard is true, so reflip offers
            // from ModifyCoinFlip effects can still be made.
            return CoinFlip.FlipCoins(_parentAction, _selfEntity, _stateInformation, _randomBoolGetter, numberOfCoins,
                false, false, true);
        }
    }
}

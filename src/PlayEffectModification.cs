/*
 * Wraps one PlayEffectDelta as an action modification that records its action GUID, origin entity
 * ID and process IDs. A factory reads the current action and sub-action process IDs from the match
 * operation, then hands them to a builder. The builder collects the delta and builds the
 * modification. The modification never reports a possible knockout. When privatized for a viewer,
 * it masks the IDs of the delta's entity addresses that sit in positions private to that player.
 */
using MatchLogic.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace MatchLogic
{
    [Serializable]
    public class PlayEffectModification : ActionModification
    {
        [JsonProperty] public PlayEffectDelta playEffectDelta { get; private set; }

        [JsonConstructor]
        public PlayEffectModification()
        {

        }

        public PlayEffectModification(
            MatchAction modificationAction,
            MatchEntity modificationOrigin,
            string actionProcessID,
            string subActionProcessID,
            PlayEffectDelta delta)
            : base(modificationAction.actionGuid, modificationOrigin.entityID, actionProcessID, subActionProcessID)
        {
            // The delta is stored as given; a null delta is accepted here.
            playEffectDelta = delta;
        }

        /// <summary>
        /// Trim followed by Replace indents each later line under the header, so "A\nB" becomes
        /// "\tA\n\tB".
        /// </summary>
        public override string PrintInheritor(MatchBoard board, bool verbose)
        {
            return $"PlayEffectDelta:\n" +
                   $"\t{playEffectDelta.Print(verbose).Trim().Replace("\n", "\n\t")}";
        }

        public override bool PossibleToCauseKnockoutWithModification()
        {
            return false;
        }

        /// <summary>
        /// Only entity IDs are masked here; the setup flags, entity list and hidden-effect list go
        /// unused. Each address is checked against the viewing player through
        /// MatchUtils.IsPosPrivateToPlayer.
        /// </summary>
        public override void Privatize(bool p1InSetup, bool p2InSetup, bool isPlayer1, List<MatchEntity> entitiesToUpdate, List<string> hiddenEffects)
        {
            var entityAddresses = playEffectDelta.GetRelevantEntityAddresses();
            foreach (var entity in entityAddresses)
            {
                if (MatchUtils.IsPosPrivateToPlayer(entity.pos, isPlayer1))
                {
                    entity.PrivatizeID();
                }
            }
        }
    }

    public class PlayEffectModificationBuilder : IActionModificationBuilder<PlayEffectModification>
    {
        /// <summary>
        /// These four values are fixed when the builder is made, so only the delta varies between
        /// builds.
        /// </summary>
        readonly MatchAction _modificationAction;
        readonly MatchEntity _modificationOrigin;
        readonly string _actionProcessId;
        readonly string _subActionProcessId;

        PlayEffectDelta _delta;

        public PlayEffectModificationBuilder(MatchAction modificationAction, MatchEntity modificationOrigin, string actionProcessID, string subActionProcessID)
        {
            _modificationAction = modificationAction;
            _modificationOrigin = modificationOrigin;
            _actionProcessId = actionProcessID;
            _subActionProcessId = subActionProcessID;
        }

        /// <summary>
        /// Returns the same builder so the call can be chained before Build.
        /// </summary>
        public PlayEffectModificationBuilder WithEffect(PlayEffectDelta delta)
        {
            _delta = delta;
            return this;
        }

        /// <summary>
        /// Calling Build without WithEffect passes a null delta to the modification.
        /// </summary>
        public PlayEffectModification Build()
        {
            return new PlayEffectModification(_modificationAction, _modificationOrigin, _actionProcessId, _subActionProcessId, _delta);
        }
    }

    public class PlayEffectModificationBuilderFactory : IActionModificationBuilderFactory<PlayEffectModificationBuilder, PlayEffectModification>
    {
        MatchAction _parentAction;
        MatchEntity _selfEntity;
        StateInformation _stateInformation;

        public PlayEffectModificationBuilderFactory(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            _stateInformation = stateInformation;
            _selfEntity = selfEntity;
            _parentAction = parentAction;
        }

        /// <summary>
        /// Both process IDs are read from whatever action is current when Create runs, so a builder
        /// must be created while the intended action and sub-action are still active.
        /// </summary>
        public PlayEffectModificationBuilder Create()
        {
            var curActionProcessID = _stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            var curSubActionProcessID = _stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            return new PlayEffectModificationBuilder(_parentAction, _selfEntity, curActionProcessID, curSubActionProcessID);
        }
    }
}

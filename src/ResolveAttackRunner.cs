/*
 * Wraps one attack-resolution step as a sub-action runner. The constructor captures the damage to
 * resolve and the action context, and Run hands them to a new ResolveAttack. It then reports
 * whether a modification was produced and whether the operation is now waiting for input.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class ResolveAttackRunner : ISubActionRunner
    {
        private readonly IEnumerable<ApplyDamageModification> _damageToResolve;
        private readonly CardAction _parentAction;
        private readonly CardEntity _selfEntity;
        private readonly StateInformation _stateInformation;
        private readonly IOperationStatusRetriever _operationStatusRetriever;

        public ResolveAttackRunner(
            IEnumerable<ApplyDamageModification> damageToResolve,
            CardAction parentAction,
            CardEntity selfEntity,
            StateInformation stateInformation,
            IOperationStatusRetriever operationStatusRetriever)
        {
            _operationStatusRetriever = operationStatusRetriever;
            _stateInformation = stateInformation;
            _selfEntity = selfEntity;
            _parentAction = parentAction;
            _damageToResolve = damageToResolve;
        }

        public SubActionRunResult Run()
        {
            var resolveAttackMod = new ResolveAttack().ResolveActiveAttack(_parentAction, _selfEntity, _stateInformation, _damageToResolve);

            // A null result from ResolveActiveAttack means nothing was done, so the result carries
            // an empty array rather than an array holding null.
            var didAction = resolveAttackMod != null;
            // Read after ResolveActiveAttack, so it reflects any status change that call made.
            var waitingForInput = _operationStatusRetriever.GetStatus() == OperationStatus.WaitingForInput;
            var modsAdded = didAction
                    ? new ActionModification[] { resolveAttackMod}
                    : new ActionModification[]{};

            return new SubActionRunResult(didAction, waitingForInput, modsAdded);
        }
    }
}

/*
 * Holds the action context that stays fixed between runners: parent action, self entity, state and
 * status retriever. Callers then build a ResolveAttackRunner by passing only the damage
 * modifications to resolve.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class ResolveAttackRunnerFactory : IResolveAttackRunnerFactory
    {
        private readonly CardAction _parentAction;
        private readonly CardEntity _selfEntity;
        private readonly StateInformation _stateInformation;
        private readonly IOperationStatusRetriever _operationStatusRetriever;

        public ResolveAttackRunnerFactory(CardAction parentAction, CardEntity selfEntity, StateInformation stateInformation, IOperationStatusRetriever operationStatusRetriever)
        {
            _parentAction = parentAction;
            _selfEntity = selfEntity;
            _stateInformation = stateInformation;
            _operationStatusRetriever = operationStatusRetriever;
        }

        /// <summary>
        /// Each call builds a new runner around the given damage and reuses the context captured in
        /// the constructor.
        /// </summary>
        public ISubActionRunner Create(IEnumerable<ApplyDamageModification> damageToResolve)
        {
            return new ResolveAttackRunner(damageToResolve, _parentAction, _selfEntity, _stateInformation, _operationStatusRetriever);
        }
    }

}

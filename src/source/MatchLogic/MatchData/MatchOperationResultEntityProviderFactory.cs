/*
 * Picks which entity provider the match operation code gets, using one flag fixed at construction.
 * True yields the filtered provider, which replaces older states of an entity in the outgoing
 * list. False yields the plain serialized provider, which only skips entries already contained.
 */
using MatchLogic.source.MatchLogic.MatchOperation.DataObjects;

namespace MatchLogic.source.MatchLogic.MatchData
{
    public class MatchOperationResultEntityProviderFactory :  IMatchOperationResultEntityProviderFactory
    {
        private readonly bool _useFilteredSerializedMatchOperationResultEntityProvider;

        public MatchOperationResultEntityProviderFactory(bool useFilteredSerializedMatchOperationResultEntityProvider)
        {
            _useFilteredSerializedMatchOperationResultEntityProvider = useFilteredSerializedMatchOperationResultEntityProvider;
        }

        /// <summary>
        /// Each call builds a new provider; neither provider type shown keeps any fields.
        /// </summary>
        public IMatchOperationResultEntityProvider CreateMatchOperationResultEntityProvider()
        {
            IMatchOperationResultEntityProvider provider;
            if (_useFilteredSerializedMatchOperationResultEntityProvider)
            {
                provider = new FilteredSerializedMatchOperationResultEntityProvider();
            }
            else
            {
                provider = new SerializedMatchOperationResultEntityProvider();
            }
            return provider;
        }
    }
}

/*
 * Reads every string stored under one metadata key on the given player, deserializes each into a
 * CardEntity, and returns the ones that succeed, in stored order. An entry that throws is logged
 * and skipped, so one bad state does not stop the rest.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    /// <summary>
    /// Rebuilds card entities from serialized states stored on the player under
    /// PlayerLastTurnKODaldedorStates.
    /// </summary>
    public class LastTurnKOPlayerDaldedorEntityRetriever : IEntityRetriever
    {
        /// <summary>
        /// Fixed at construction, but each RetrieveEntities call reads the metadata again, so
        /// results follow the player's state at call time.
        /// </summary>
        public PlayerEntity PlayerToRetrieveEntitiesFrom { get; }

        public LastTurnKOPlayerDaldedorEntityRetriever(PlayerEntity playerToRetrieveEntitiesFrom)
        {
            PlayerToRetrieveEntitiesFrom = playerToRetrieveEntitiesFrom;
        }

        public IEnumerable<MatchEntity> RetrieveEntities()
        {
            List<MatchEntity> prevDaldedorEntities = new List<MatchEntity>();

            var daldedorEntities
                = PlayerToRetrieveEntitiesFrom.GetAllStringMetaData(
                    MetaDataKey.PlayerLastTurnKODaldedorStates);

            foreach (var daldedorEntity in daldedorEntities)
            {
                try
                {
                    CardEntity deserializeCard = CardEntity.DeserializeCard(daldedorEntity);
                    // A null result is dropped quietly, unlike an exception, which is logged.
                    if (deserializeCard != null)
                    {
                        prevDaldedorEntities.Add(deserializeCard);   
                    }
                }
                catch (System.Exception exc)
                {
                    // The log includes the exception, every saved state and the one that failed,
                    // so the failing input can be inspected from the log alone.
                    PelnetorServiceLogger.Log(
                    $"{exc.Message}\n{exc.StackTrace}"
                    + $"\nUnable to parse entities retrieved from meta data\n\n" +
                    $"Saved entity states:\n" +
                     $"{string.Join("\n", daldedorEntities)}" + 
                    $"\n\nFailed to deserialize this card:\n{daldedorEntity}",
                    PelnetorServiceLogger.LogLevel.ERROR
                    );
                    // Flushes immediately after each failure rather than leaving the entry
                    // buffered.
                    PelnetorServiceLogger.Flush();
                }
            }
            
            return prevDaldedorEntities;
        }
    }
}

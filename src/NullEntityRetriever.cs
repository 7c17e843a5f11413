/*
 * Entity retriever that always yields a new, empty array.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class NullEntityRetriever : IEntityRetriever
    {
        public IEnumerable<MatchEntity> RetrieveEntities()
        {
            return new MatchEntity[0]; 
        }
    }
}

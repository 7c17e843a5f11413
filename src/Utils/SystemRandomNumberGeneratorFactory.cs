/*
 * Creates a new System.Random-backed generator seeded with the given value on every call, so
 * generators share no state.
 */
namespace MatchLogic.Utils
{
    public class SystemRandomNumberGeneratorFactory : IRandomNumberGeneratorFactory
    {
        public IRandomNumberGenerator CreateRandomNumberGenerator(int randomSeed)
        {
            return new SystemRandomNumberGenerator(randomSeed);
        }
    }
}

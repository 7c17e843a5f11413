namespace MatchLogic.Utils
{
    public class FixedSeedGenerator : IRandomSeedGenerator
    {
        private readonly int fixedSeed;

        public FixedSeedGenerator(int fixedSeed = 0)
        {
            this.fixedSeed = fixedSeed;
        }
        
        /// <summary>
        /// Returns the same seed on every call; the default is 0.
        /// </summary>
        public int GetRandomSeed()
        {
            return fixedSeed;
        }
    }
}

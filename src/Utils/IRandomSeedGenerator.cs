namespace MatchLogic.Utils
{
    /// <summary>
    /// Generates random seeds for <see cref="IRandomNumberGenerator"/>.
    /// </summary>
    public interface IRandomSeedGenerator
    {
        /// <summary>
        /// The seed produced here is the input for the generator factory.
        /// </summary>
        public int GetRandomSeed();
    }
}

namespace MatchLogic.Utils;

/// <summary>
/// Encapsulates creation of multiple IRandomNumberGenerator.
/// </summary>
public interface IRandomNumberGeneratorFactory
{
    /// <summary>
    /// A given seed is passed in so that the generator's sequence can be recreated from that seed.
    /// </summary>
    public IRandomNumberGenerator CreateRandomNumberGenerator(int randomSeed);
}

/*
 * Implements IRandomNumberGenerator over System.Random. The seeded constructor gives a repeatable
 * sequence for the same seed, and the parameterless one gives an unseeded sequence.
 */
using System;

namespace MatchLogic.Utils
{
    public class SystemRandomNumberGenerator : IRandomNumberGenerator
    {
        private readonly Random _random;

        public SystemRandomNumberGenerator()
        {
            _random = new Random();
        }

        public SystemRandomNumberGenerator(int randomSeed)
        {
            _random = new Random(randomSeed);
        }
        
        public int GetNextInteger(int minValueInclusive, int maxValueExclusive)
        {
            // The upper bound is exclusive. Random throws ArgumentOutOfRangeException when the
            // minimum is greater than the maximum.
            return _random.Next(minValueInclusive, maxValueExclusive);
        }

        public int GetNextInteger(int maxValue)
        {
            // Returns a value from 0 up to maxValue minus 1; a negative maxValue makes Random
            // throw.
            return _random.Next(maxValue);
        }

        public int GetNextInteger()
        {
            return _random.Next();
        }
    }
}

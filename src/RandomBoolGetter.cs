/*
 * Produces random booleans from System.Random. Seeding from a match operation makes the same seed
 * yield the same sequence.
 */
using System;

namespace MatchLogic;

public class RandomBoolGetter : IRandomBoolGetter {
    public static RandomBoolGetter FromMatchOperationSeed(MatchOperation matchOperation) => new(new Random(matchOperation.GetRandomSeed()));

    private readonly Random _random;

    public RandomBoolGetter(Random random) => _random = random;

    /// <summary>
    /// Next(0, 2) returns 0 or 1, so true and false are equally likely.
    /// </summary>
    public bool GetRandomBool() => _random.Next(0, 2) > 0;
}

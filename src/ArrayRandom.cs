using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Provide an extension for making it easy to access a random element of an array.
/// </summary>
public static class ArrayRandom
{
    /// <summary>
    /// Get a random element of the array.
    /// </summary>
    public static T PickRandom<T>(this T[] array)
    {
        // Integer Random.Range excludes the max, so indices run 0 to Length-1; an empty array
        // throws.
        return array[Random.Range(0, array.Length)];
    }
}

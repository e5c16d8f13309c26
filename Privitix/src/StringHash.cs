using System;

internal sealed class StringHash
{
    /// <summary>
    /// FNV-1a 32-bit offset basis: the starting hash for any non-null string, so an empty string
    /// hashes to this value, not 0.
    /// </summary>
    private const uint UNIQUE = 2166136261u;
    /// <summary>
    /// FNV-1a 32-bit prime. Each step multiplies by it after the XOR.
    /// </summary>
    private const uint PRIME = 16777619u;

    /// <summary>
    /// Helper function for calculating stable hash, since the String.GetHasCode() is not stable
    /// </summary>
    /// <param name="s">String to hash</param>
    /// <returns>The hash, or 0 if s is null</returns>
    internal static uint ComputeStringHash(string s)
    {
        // A null string keeps this 0. It can collide with a real string that also hashes to 0.
        uint hash = 0;

        if (s != null)
        {
            hash = UNIQUE;
            for (int i = 0; i < s.Length; i++)
            {
                // XOR comes before multiply (FNV-1a order). Each UTF-16 code unit counts as one
                // value, not as bytes. The multiply wraps modulo 2^32 in the default unchecked
                // context. Example: "a" gives (97 ^ 2166136261) * 16777619 = 0xE40C292C.
                hash = (((uint)s[i]) ^ hash) * PRIME;
            }
        }

        return hash;
    }
}

/*
 * Holds one static map from string keys to integer values, shared by all code in the assembly.
 */
using System.Collections.Generic;

internal class LookupTable
{
    internal static Dictionary<string, int> Entries;
}

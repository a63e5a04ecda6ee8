/*
 * Holds one process-wide static map from string names to integer ids.
 */
using CTI32NetLib;
using System.Collections.Generic;

class SharedState
{
    internal static Dictionary<string, int> nameToId;
}

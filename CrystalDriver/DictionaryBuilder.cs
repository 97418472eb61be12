/*
 * Parses a semicolon-separated list of key=value pairs into a string dictionary.
 */
using System.Collections.Generic;

namespace CrystalDriver {
    internal class DictionaryBuilder
    {
        public static Dictionary<string, string> BuildDictFromString(string values)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            char[] delim = { ';' };
            // Empty segments, such as from "a=1;;b=2", are skipped.
            var parts = values.Split(delim, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts)
            {
                var sp = part.Split('=');
                // A duplicate key throws ArgumentException, and a part without '=' throws
                // IndexOutOfRangeException.
                ret.Add(sp[0], sp[1]);
            }
            return ret;

        }
    }
}

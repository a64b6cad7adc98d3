/*
 * Supplies the fixed name "searched", which comes first in Pair.Names.
 */
namespace PairSearched
{
    public static class Searched
    {
        public static string Name()
        {
            return "searched";
        }
    }
}

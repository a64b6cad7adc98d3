/*
 * Supplies the fixed name "beside", which Pair.Names puts after "searched".
 */
namespace PairBeside
{
    public static class Beside
    {
        public static string Name()
        {
            return "beside";
        }
    }
}

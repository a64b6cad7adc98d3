/*
 * Joins the two names with a comma, giving "searched,beside".
 */
namespace PluginPair
{
    public static class Pair
    {
        public static string Names()
        {
            return PairSearched.Searched.Name() + "," + PairBeside.Beside.Name();
        }
    }
}

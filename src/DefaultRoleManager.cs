/*
 * Defines two role-name constants whose values equal their identifiers.
 */
namespace CommonUtilities
{
    public class DefaultRoleManager
    {
        public const string FGC_Anonymous = "FGC_Anonymous";
        public const string FGC_LoginUser = "FGC_LoginUser";
    }
}

/*
 * Process-wide settable flag telling code whether it runs under unit tests. It starts false.
 */
namespace CommonUtilities
{
    public class UnitTestIndicater
    {
        static UnitTestIndicater()
        {
            IsUnitTest = false; 
        }

        public  static bool IsUnitTest { get; set; }
    }
}

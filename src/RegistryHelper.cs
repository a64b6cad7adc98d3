/*
 * Keeps one process-wide IRegistry. The getter creates a RegistryImp the first time it finds none,
 * and the setter can replace it.
 */
namespace CommonUtilities
{
    public class RegistryHelper
    {
        private static IRegistry _registry;
        public static IRegistry Instance 
        {
            get
            {
                if (_registry == null)
                    _registry = new RegistryImp();
                return _registry;
            }
            set
            {
                _registry = value;
            } 
        }
    }
}

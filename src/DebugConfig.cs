/*
 * Keeps one DebugConfigData, created in the static constructor with a null language and all three
 * flags false. Instance always returns that object, whose properties callers may change.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CommonUtilities
{
    public static class DebugConfig
    {
        private static DebugConfigData _instance;
        static DebugConfig()
        {
            _instance = new DebugConfigData();
        }

        public static DebugConfigData Instance => _instance;
    }

    public class DebugConfigData
    {
        public string language { get; set; }
        public bool debugUserServiceAsServer { get; set; }
        public bool checkDesignerLicense { get; set; }
        public bool checkServerLicense { get; set; }
    }
}

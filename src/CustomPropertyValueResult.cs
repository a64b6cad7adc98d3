/*
 * Result of looking up a custom property on a user: Find says whether the key exists, separately
 * from Value, which may be empty.
 */
namespace CommonUtilities
{
    public class CustomPropertyValueResult
    {
        private static CustomPropertyValueResult _notFind;
        public static CustomPropertyValueResult NotFind
        {
            get
            {
                // One shared instance is created lazily. Its setters are public, so changing it
                // affects every caller that uses NotFind.
                if (_notFind == null)
                {
                    _notFind = new CustomPropertyValueResult();
                }
                return _notFind;
            }

        }

        /// <summary>
        /// 表示是否找到用户自定义属性
        /// 例如找到 key=Org value=""
        /// </summary>
        public bool Find { get;set; }
        public string Value { get; set; }
    }
}

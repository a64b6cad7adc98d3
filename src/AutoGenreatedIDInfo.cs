using System;
using System.Collections.Generic;

namespace CommonUtilities
{
    public class AutoGenreatedIDSetting : System.ICloneable
    {
        public List<AutoIDComponent> Composition { get; set; }
        public AutoIDGenerateTime GenerateTime { get; set; }
        public bool IgnoreConflictWhenSave { get; set; }
        public AbandonedIDReusingMode ReusingMode { get; set; }

        public object Clone()
        {
            var result = new AutoGenreatedIDSetting()
            {
                GenerateTime = GenerateTime, IgnoreConflictWhenSave = IgnoreConflictWhenSave, ReusingMode = this.ReusingMode
            };
            // A null Composition stays null in the clone rather than becoming an empty list.
            if (this.Composition != null)
            {
                result.Composition = new List<AutoIDComponent>();
                foreach (var component in Composition)
                {
                    // Null components are kept as null entries, so positions in the list match the
                    // original.
                    result.Composition.Add(component?.Clone() as AutoIDComponent);
                }
            }

            return result;
        }
    }

    public class AutoGenreatedIDInfo
    {
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public int IdStrLength { get; set; }
        public AutoGenreatedIDSetting Setting { get; set; }
    }

    public class AutoIDComponent : System.ICloneable
    {
        public AutoIDComponentType ComponentType { get; set; }
        public object Content { get; set; }

        public object Clone()
        {
            var clone = new AutoIDComponent() {ComponentType = ComponentType};
            // Content that is not cloneable, such as a string or boxed value, is shared by
            // reference with the original.
            if (Content is ICloneable)
            {
                clone.Content = (Content as ICloneable).Clone();
            }
            else
            {
                clone.Content = Content;
            }

            return clone;
        }
    }
}

/*
 * Immutable holder pairing a key identifier with its key text, both fixed at construction.
 */
namespace CommonUtilities.Security
{
    public class PemKey
    {
        public string Id { get; }

        public string Value { get; }

        public PemKey(string id, string value)
        {
            Id = id;
            Value = value;
        }
    }
}

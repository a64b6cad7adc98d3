namespace Forguncy
{
    public static class ForguncyVersion
    {
        /// <summary>
        /// The version of this library's assembly.
        /// </summary>
        public static System.Version Version { get; } = typeof(ForguncyVersion).Assembly.GetName().Version;
    }
}

namespace TraceApp.Utils
{
    /// <summary>
    /// Keys of navigation parameters shared by several pages.
    /// </summary>
    public static class NavigationParameterKeys
    {
        public const string Tracability = "Tracability";
    }
}

namespace CalmeRel
{
    /// <summary>
    /// Main application theme.
    /// </summary>
    public enum ApplicationTheme
    {
        /// <summary>
        /// Light theme.
        /// </summary>
        Light,

        /// <summary>
        /// Dark theme.
        /// </summary>
        Dark
    }
}

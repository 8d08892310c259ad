namespace CalmeRel
{
    /// <summary>
    /// Application themes.
    /// </summary>
    public enum Themes
    {
        /// <summary>
        /// Dark is 0 here, while ApplicationTheme and WindowsTheme have Light as 0.
        /// </summary>
        Dark,

        Light
    }
}

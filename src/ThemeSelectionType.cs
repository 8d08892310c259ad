namespace CalmeRel
{
    /// <summary>
    /// Type of theme selection.
    /// </summary>
    public enum ThemeSelectionType
    {
        /// <summary>
        /// Values are implicit, so reordering members changes their numbers.
        /// </summary>
        DynamicSwitch,

        ManualSwitch,

        SystemDefault
    }
}

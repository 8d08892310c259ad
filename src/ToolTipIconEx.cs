namespace CalmeRel
{
    /// <summary>
    /// Type of the tooltip.
    /// </summary>
    public enum ToolTipIconEx
    {
        /// <summary>
        /// None is 0, so an unset icon means none.
        /// </summary>
        None,
        Info,
        Warning,
        Error
    }
}

namespace CalmeRel
{
    /// <summary>
    /// Defines type of dialog buttons.
    /// </summary>
    public enum DialogButtonTypes
    {
        /// <summary>
        /// Values are implicit, so reordering members changes their numbers.
        /// </summary>
        Primary,
        Secondary,
        Link
    }
}

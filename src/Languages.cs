namespace CalmeRel
{
    /// <summary>
    /// Application languages.
    /// </summary>
    public enum Languages
    {
        /// <summary>
        /// None is 0, the value of an unset language field.
        /// </summary>
        None,

        English,

        Persian
    }
}

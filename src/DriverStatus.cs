namespace CalmeRel
{
    /// <summary>
    /// Driver status.
    /// </summary>
    public enum DriverStatus
    {
        /// <summary>
        /// Running is 0, so an unset status reads as Running.
        /// </summary>
        Running,

        Disabled,

        Stopped,

        NotFound
    }
}

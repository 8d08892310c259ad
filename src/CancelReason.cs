namespace CalmeRel
{
    /// <summary>
    /// VPN connection cancel reason.
    /// </summary>
    public enum CancelReason
    {
        /// <summary>
        /// Unknown or unexpected reason.
        /// </summary>
        Unexpected = 0,

        /// <summary>
        /// Time out reason.
        /// </summary>
        TimedOut = 1,

        /// <summary>
        /// Error.
        /// </summary>
        ErrorOccurred = 2,

        /// <summary>
        /// Explicitly canceled by the user.
        /// </summary>
        UserAction = 3
    }
}

namespace CalmeRel
{
    /// <summary>
    /// Status of free trial account request.
    /// </summary>
    public enum TestAccountStatus
    {
        /// <summary>
        /// OK is 0. The other values are implicit, so order matters.
        /// </summary>
        OK,
        NotFoundOrExpired,
        IpConflict,
        InvalidCode,
        AlreadyTaken,
        Exceeded,

        AccountNotSetOnAuthServer,

        AuthServerError
    }
}

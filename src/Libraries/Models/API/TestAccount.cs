namespace CalmeRel.Libraries.Models.API
{
    /// <summary>
    /// Test account credentials.
    /// </summary>
    public class TestAccountCredentials
    {
        /// <summary>
        /// Username.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Password.
        /// </summary>
        public string Password { get; set; }
    }

    /// <summary>
    /// Reply to a free-trial request: a status plus the issued credentials.
    /// </summary>
    public class TestAccount
    {
        /// <summary>
        /// Status of the request.
        /// </summary>
        public TestAccountStatus Status { get; set; }

        /// <summary>
        /// Data.
        /// </summary>
        public TestAccountCredentials Account { get; set; }
    }
}

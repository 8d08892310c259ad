namespace CalmeRel
{
    /// <summary>
    /// Unknown is 0, so an unset reason reads as Unknown.
    /// </summary>
    public enum ConnectionDropReason
    {
        Unknown,

        /// <summary>
        /// When user manually disconnects the VPN connection from the tray application.
        /// </summary>
        UserAction,

        /// <summary>
        /// When connection is dropped because of the kill-switch
        /// </summary>
        KillSwitch,

        /// <summary>
        /// TrojanService reports this when its core exits after connecting.
        /// </summary>
        Unexpected
    }
}

namespace CalmeRel
{
    /// <summary>
    /// Service name enums.
    /// </summary>
    public enum ServiceNames
    {
        /// <summary>
        /// Values are implicit. Trojan is 2 and is what TrojanService returns as Name.
        /// </summary>
        OpenVPN,

        ShadowSocks,

        Trojan,

        WireGuard,

        VPN,


        Cisco
    }
}

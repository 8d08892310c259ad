namespace CalmeRel
{
    /// <summary>
    /// Protocol selection types.
    /// </summary>
    public enum ProtocolSelectionTypes
    {
        /// <summary>
        /// Application recommended protocol.
        /// </summary>
        Recommended,

        /// <summary>
        /// Last protocol user connected to.
        /// </summary>
        LastConnected
    }
}

namespace CalmeRel
{
    /// <summary>
    /// Plan page window state.
    /// </summary>
    public enum PlansPageState
    {
        /// <summary>
        /// Purchase is 0, so an unset state means Purchase.
        /// </summary>
        Purchase,
        Recharge
    }
}

namespace CalmeRel
{
    /// <summary>
    /// Animation left direction.
    /// </summary>
    public enum AnimationSlideInDirection
    {
        /// <summary>
        /// Values are implicit, so reordering members changes their numbers.
        /// </summary>
        Left,

        Right,

        Top,

        Bottom
    }
}

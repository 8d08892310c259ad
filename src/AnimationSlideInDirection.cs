namespace CalmeRel
{
    /// <summary>
    /// The side a view slides in from.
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

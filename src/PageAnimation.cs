namespace CalmeRel
{
    /// <summary>
    /// Page animations.
    /// </summary>
    public enum PageAnimation
    {
        /// <summary>
        /// None is 0, so an unset animation means no animation.
        /// </summary>
        None,

        SlideAndFadeInFromRight,

        SlideAndFadeOutToLeft
    }
}

/*
 * Selects which dimension, width or height, a size refers to.
 */
namespace CalmeRel
{
    public enum SizeTypes
    {
        Width,

        Height,
    }
}

/*
 * Data size units ordered from largest, terabytes, to smallest, kilobytes.
 */
namespace CalmeRel
{
    public enum SizeUnits
    {
        TB,

        GB,

        MB,

        KB
    }
}

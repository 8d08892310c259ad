/*
 * Two states, Idle and Busy, with explicit numeric values 0 and 1.
 */
namespace CalmeRel
{
    public enum ConnectionStates
    {
        Idle = 0,

        Busy = 1
    }
}

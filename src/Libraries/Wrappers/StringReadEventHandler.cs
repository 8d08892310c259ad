/*
 * Defines a delegate for handlers that receive one string of read text per call.
 */
namespace CalmeRel.Libraries.Wrappers
{
    public delegate void StringReadEventHandler(string text);
}

/*
 * Kind of change applied to a data item: added, updated or deleted.
 */
namespace CalmeRel
{
    public enum DataChangeState
    {
        Added,

        Updated,

        Deleted
    }
}

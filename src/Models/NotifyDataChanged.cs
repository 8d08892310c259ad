namespace CalmeRel.Models;

/// <summary>
/// Notify Model use for Notifying of changes to the server
/// </summary>
/// <typeparam name="T"></typeparam>
public class NotifyDataChanged<T>
    where T : IEntity
{
    /// <summary>
    /// Entity that changed
    /// </summary>
    public T Item { get; set; }

    /// <summary>
    /// Notification type
    /// </summary>
    public DataChangeState State { get; set; }

    /// <inheritdoc />
    public NotifyDataChanged()
    {

    }

    /// <inheritdoc />
    public NotifyDataChanged(T item, DataChangeState state)
    {
        // Carries the changed entity and the kind of change for OnEntityStateChanged listeners.
        Item = item;
        State = state;
    }
}

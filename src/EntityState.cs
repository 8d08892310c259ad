namespace CalmeRel
{
    /// <summary>
    /// Defines possible states of change tracking to an entity.
    /// </summary>
    public enum EntityState
    {
        /// <summary>
        /// Not tracked.
        /// </summary>
        Detached,

        /// <summary>
        /// Tracked and matching the stored copy. Members carry implicit values, so their order
        /// fixes their numbers.
        /// </summary>
        Unchanged,

        /// <summary>
        /// Represents an entity that has been deleted from db.
        /// </summary>
        Deleted,

        /// <summary>
        /// Represents an entity that has been modified.
        /// </summary>
        Modified,

        /// <summary>
        /// Represents an entity being tracked but does not yet exist in db.
        /// </summary>
        Added
    }
}

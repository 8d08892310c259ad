/*
 * A service entry with display text, master credentials, enabled and recommended flags, sort order
 * and timestamps.
 */
using System;

namespace CalmeRel.Models.API;

public class ServiceInfo : IEntity
{
    public long? Id { get; set; }

    public string Name { get; set; }

    public string DisplayName { get; set; }

    public string Description { get; set; }

    public string MasterUsername { get; set; }

    public string MasterPassword { get; set; }

    public bool IsEnabled { get; set; }

    public bool IsRecommended { get; set; }

    public int OrderIndex { get; set; }

    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// Nullable, so an entry that was never updated keeps null here.
    /// </summary>
    public DateTime? UpdatedAt { get; set; }
}

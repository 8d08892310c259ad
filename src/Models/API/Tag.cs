/*
 * A tag with a key name, display name, description and optional creation and update times.
 */
using System;

namespace CalmeRel.Models.API;

public class Tag : IEntity
{
    public long? Id { get; set; }

    public string KeyName { get; set; }

    public DateTime? CreatedAt { get; set; }

    public DateTime? UpdatedAt { get; set; }

    public string DisplayName { get; set; }

    public string Description { get; set; }
}

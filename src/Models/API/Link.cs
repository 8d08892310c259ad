/*
 * A link entry with a key, name, URL, menu order, visibility flags and timestamps.
 */
using System;

namespace CalmeRel.Models.API;

public class Link : IEntity
{
    public long? Id { get; set; }

    public string KeyName { get; set; }

    /// <summary>
    /// Typed as object, so any JSON shape binds here.
    /// </summary>
    public object Name { get; set; }

    public string Url { get; set; }

    public int OrderIndex { get; set; }

    public bool DisplayOnMenu { get; set; }

    public bool IsHidden { get; set; }

    public DateTime CreatedAt { get; set; }

    public DateTime? UpdatedAt { get; set; }
}

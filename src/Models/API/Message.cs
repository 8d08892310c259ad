using System;

namespace CalmeRel.Models.API;

/// <summary>
/// An inbox message from the server; a message with Url offers a link.
/// </summary>
public class Message : IEntity
{
    public long? Id { get; set; }

    public string Text { get; set; }

    public string Url { get; set; }

    public bool IsRead { get; set; }

    public DateTime? CreatedAt { get; set; }

    public DateTime? ExpiryDate { get; set; }
}

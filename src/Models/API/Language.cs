namespace CalmeRel.Models.API;

/// <summary>
/// Language of an active session, given by Id and Name.
/// </summary>
public class Language
{
    public long Id { get; set; }

    public string Name { get; set; }
}

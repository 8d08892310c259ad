/*
 * Id and name of a client platform, referenced by ActiveSession.
 */
namespace CalmeRel.Models.API;

public class Platform
{
    public long Id { get; set; }

    public string Name { get; set; }
}

/*
 * A stored API endpoint: a URL plus a nullable database Id.
 */
using LiteDB;

namespace CalmeRel.Models;

public class ApiEndpoint : IEntity
{
    public ApiEndpoint(string url)
    {
        Url = url;
    }

    public long? Id { get; set; }

    public string Url { get; set; }
}

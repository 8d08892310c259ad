/*
 * Base for stored entities; BsonId makes LiteDB map the nullable Id to the document's _id.
 */
using LiteDB;

namespace CalmeRel.Models
{
    public interface IEntity
    {
        [BsonId]
        long? Id { get; set; }
    }
}

/*
 * Adds only messages whose Id is not stored yet; stored messages are never updated or removed. Ids
 * are read once before the loop, and each added message raises its own OnCollectionUpdated event.
 */
using System.Linq;
using LiteDB;
using CalmeRel.Models;
using CalmeRel.Models.API;

namespace CalmeRel.Repositories
{
    public class MessageRepository : BaseRepository<Message>, IMessageRepository
    {
        protected override string CollectionName { get; } = "Messages";

        public MessageRepository(ILiteDatabase db) : base(db)
        {
        }

        public void Sync(params Message[] messages)
        {
            var existingMessages = All().ToList();

            foreach (var message in messages)
            {
                var messageExists = existingMessages.Any(m => m.Id == message.Id);

                if (messageExists)
                {
                    continue;
                }

                Add(message, true);
            }
        }
    }
}

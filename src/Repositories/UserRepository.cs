/*
 * Keeps a single account: Sync empties the collection and stores the given account under Id 1,
 * which also changes that Id on the caller's object.
 */
using LiteDB;
using CalmeRel.Models.API;

namespace CalmeRel.Repositories
{
    public class UserRepository : BaseRepository<Account>, IUserRepository
    {
        protected override string CollectionName { get; } = "Users";

        public UserRepository(ILiteDatabase db) : base(db)
        {
        }

        public Account GetUserAccount()
        {
            return Query().FirstOrDefault();
        }

        public void Sync(Account account)
        {
            DeleteAll();
            account.Id = 1;
            Add(account);
        }
    }
}

/*
 * Stores Account entities, taking one in through Sync and returning one through GetUserAccount.
 */
using CalmeRel.Models;
using CalmeRel.Models.API;

namespace CalmeRel.Repositories
{
    public interface IUserRepository : IBaseRepository<Account>
    {
        void Sync(Account account);
        Account GetUserAccount();
    }
}

/*
 * Installs all drivers in one awaitable call that takes no arguments and returns no result.
 */
using CalmeRel.Libraries.Services;
using System.Threading.Tasks;

namespace CalmeRel.Services
{
    public interface IDriverManagerService
    {
        Task InstallAllDriversAsync();
    }
}

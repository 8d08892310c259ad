/*
 * Collects ITask instances with AddTask and runs them with RunTasksAsync.
 */
using System.Threading.Tasks;
using CalmeRel.Libraries.Tasks;

namespace CalmeRel.Services
{
    public interface ITaskQueueService
    {
        void AddTask(ITask task);
        Task RunTasksAsync();
    }
}

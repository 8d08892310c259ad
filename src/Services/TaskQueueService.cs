/*
 * Collects tasks and runs them one after another in insertion order, awaiting each before starting
 * the next.
 */
using CalmeRel.Libraries.Tasks;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalmeRel.Services
{
	public class TaskQueueService
	{
		private List<ITask> _tasks = new List<ITask>();

		public void AddTask(ITask task)
		{
			_tasks.Add(task);
		}

		public async Task RunTasksAsync()
		{
			foreach (var task in _tasks)
			{
				await task.RunAsync();
			}
		}
	}
}

using CalmeRel.Libraries.Tasks;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalmeRel.Services
{
	public class TaskQueueService
	{
		private List<ITask> Tasks = new List<ITask>();

		public void AddTask(ITask task)
		{
			Tasks.Add(task);
		}

		public async Task RunTasksAsync()
		{
			foreach (var task in Tasks)
			{
				await task.RunAsync();
			}
		}
	}
}

using System.Collections.Generic;

namespace aldetor.util
{
	/// <summary>
	/// Tasks run on each ProcessTasks until they report that they are done.
	/// </summary>
	public class DelayableTaskQueue
	{
		/// <summary>
		/// Returns true when done; false to be tried again on the next ProcessTasks.
		/// </summary>
		public delegate bool DelayableTask();

		private List<DelayableTask> tasks = new List<DelayableTask>();

		public void AddDelayableTask(DelayableTask _task)
		{
			tasks.Add(_task);
		}

		/// <summary>
		/// Runs the tasks queued so far in order; tasks added meanwhile wait for the next call.
		/// </summary>
		public void ProcessTasks()
		{
			var current = tasks;
			tasks = new List<DelayableTask>();
			var pending = new List<DelayableTask>();
			for (int i = 0; i < current.Count; i++)
			{
				if (!current[i]())
				{
					pending.Add(current[i]);
				}
			}
			pending.AddRange(tasks);
			tasks = pending;
		}
	}
}

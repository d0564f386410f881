using System;
using System.Collections.Generic;

namespace F_Sync
{
	/// <summary>
	/// Holds the sync jobs. Clear stops and disposes each job before emptying the list.
	/// </summary>
	public class TaskList
	{
		private List<Task> tasks = new List<Task>();
		public List<Task> Tasks
		{
			get
			{
				return tasks;
			}
			set
			{
				tasks = value;
			}
		}

		public TaskList()
		{
		}

		/// <summary>
		/// Indexer (by index)
		/// </summary>
		public Task this[int index]
		{
			get
			{
				return tasks[index];
			}
		}

		/// <summary>
		/// Indexer (by Task Name)
		/// </summary>
		public Task this[string name]
		{
			get
			{
				// Exact, case-sensitive name match, whereas Contains ignores case. Returns the
				// first match, or null when none matches.
				for (int i = 0; i < tasks.Count; i++)
				{
					if (tasks[i].Name == name)
					{
						return tasks[i];
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Adds a task to the list
		/// </summary>
		/// <param name="task">Task to Add</param>
		public void Add(Task task)
		{
			this.tasks.Add(task);
		}


		/// <summary>
		/// Removes Task from list
		/// </summary>
		/// <param name="task">task to remove</param>
		public void Remove(Task task)
		{
			this.tasks.Remove(task);
		}


		/// <summary>
		/// Removes Task from list (by index value)
		/// </summary>
		/// <param name="index">Index of task to remove</param>
		public void Remove(int index)
		{
			this.tasks.RemoveAt(index);
		}


		/// <summary>
		/// Clears list of all added tasks.
		/// </summary>
		public void Clear()
		{
			if (this.tasks.Count > 0)
			{
				for (int i = 0; i < this.tasks.Count; i++)
				{
					if (this.tasks[i].Started)
					{
						this.tasks[i].Stop();
					}
					// Dispose runs even on jobs that are not started. After this the task's timer
					// is unusable.
					this.tasks[i].Dispose();
				}
			}
			this.tasks.Clear();
		}

		/// <summary>
		/// No. of tasks currently held by list
		/// </summary>
		public int Count
		{
			get
			{
				return tasks.Count;
			}
		}

		/// <summary>
		/// Checks if tasklist already uses the task name.
		/// </summary>
		/// <param name="name">Task Name</param>
		/// <returns></returns>
		public bool Contains(string name)
		{
			for (int i = 0; i < tasks.Count; i++)
			{
				// Case-insensitive check used to keep names unique. A task with a null Name throws
				// here.
				if (tasks[i].Name.ToLower() == name.ToLower())
				{
					return true;
				}
			}
			return false;
		}
	}
}

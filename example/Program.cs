using System;

namespace F_Sync.Example
{
	/// <summary>
	/// Example caller of the library: syncs FOLDER_A and FOLDER_B until Enter is pressed, then
	/// prints the task's Actions.
	/// Usage: dotnet run --project example -- FOLDER_A FOLDER_B INTERVAL_MS TYPE
	/// </summary>
	public class Program
	{
		/// <summary>
		/// Runs the example.
		/// </summary>
		/// <param name="args">FOLDER_A, FOLDER_B, INTERVAL_MS and TYPE</param>
		public static void Main(string[] args)
		{
			TaskList list = new TaskList();
			list.Add(new Task("example", args[0], args[1], int.Parse(args[2]), int.Parse(args[3])));
			Task task = list["example"];
			task.Start();
			Console.WriteLine("Syncing every " + task.Interval + " ms until Enter is pressed.");
			Console.ReadLine();
			task.Stop();
			lock (task.Actions)
			{
				foreach (string action in task.Actions)
				{
					Console.WriteLine(action);
				}
			}
			list.Clear();
		}
	}
}

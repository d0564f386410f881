using System;
using System.IO;
using System.Threading;
using Xunit;

namespace F_Sync.Tests
{
	/// <summary>
	/// Runs Task and TaskList as a caller does, each test in temp folders that it makes and removes.
	/// </summary>
	public class TaskTests : IDisposable
	{
		private string root = Path.Combine(Path.GetTempPath(), "F_Sync." + Guid.NewGuid().ToString("N"));
		private string a;
		private string b;

		/// <summary>
		/// Makes the temp folder A; B is left for the task to make.
		/// </summary>
		public TaskTests()
		{
			this.a = Path.Combine(this.root, "A");
			this.b = Path.Combine(this.root, "B");
			Directory.CreateDirectory(this.a);
		}

		/// <summary>
		/// Removes the temp folders.
		/// </summary>
		public void Dispose()
		{
			Directory.Delete(this.root, true);
		}

		/// <summary>
		/// Writes a file under folder, making its folders.
		/// </summary>
		private static string Write(string folder, string file, string text)
		{
			string path = Path.Combine(folder, file);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>
		/// Waits, a few seconds at most, until an action holding text is logged.
		/// </summary>
		private static void WaitFor(Task task, string text)
		{
			for (int i = 0; !Logged(task, text); i++)
			{
				Assert.True(i < 5000, "Not logged: " + text);
				Thread.Sleep(1);
			}
		}

		/// <summary>
		/// Tells whether an action holding text is logged, reading Actions under its lock.
		/// </summary>
		private static bool Logged(Task task, string text)
		{
			lock (task.Actions)
			{
				return task.Actions.Exists(action => action.Contains(text));
			}
		}

		/// <summary>
		/// Type 0 creates B, copies new and newer files, leaves a newer copy in B and removes what A lacks.
		/// </summary>
		[Fact]
		public void Type0MirrorsAToB()
		{
			Write(this.a, "x.txt", "x");
			Write(this.a, "sub/y.txt", "y");
			Task task = new Task("mirror", this.a, this.b, 60000, 0);
			task.Execute();
			WaitFor(task, "Sync Completed! 2 action(s) performed.");
			Assert.Equal("x", File.ReadAllText(Path.Combine(this.b, "x.txt")));
			Assert.Equal("y", File.ReadAllText(Path.Combine(this.b, "sub/y.txt")));

			Write(this.a, "x.txt", "x2");
			File.SetLastWriteTime(Path.Combine(this.b, "x.txt"), DateTime.Now.AddHours(-1));
			File.SetLastWriteTime(Write(this.b, "sub/y.txt", "newer"), DateTime.Now.AddHours(1));
			string extra = Write(this.b, "extra.txt", "extra");
			task.Execute();
			WaitFor(task, "File Removed : " + extra);
			Assert.Equal("x2", File.ReadAllText(Path.Combine(this.b, "x.txt")));
			Assert.Equal("newer", File.ReadAllText(Path.Combine(this.b, "sub/y.txt")));
			Assert.False(File.Exists(extra));
		}

		/// <summary>
		/// Type 0 removes a file that A lacks without removing the files beside it in deeper folders.
		/// </summary>
		[Fact]
		public void Type0KeepsNestedFilesThatAStillHas()
		{
			DateTime time = DateTime.Now.AddHours(-1);
			File.SetLastWriteTime(Write(this.a, "sub/deep/y.txt", "y"), time);
			File.SetLastWriteTime(Write(this.b, "sub/deep/y.txt", "y"), time);
			string extra = Write(this.b, "sub/extra.txt", "extra");
			Task task = new Task("nested", this.a, this.b, 60000, 0);
			task.Execute();
			WaitFor(task, "File Removed : " + extra);
			task.Execute();
			WaitFor(task, "Sync Completed! 0 action(s) performed.");
			Assert.True(File.Exists(Path.Combine(this.b, "sub/deep/y.txt")));
			Assert.False(File.Exists(extra));
		}

		/// <summary>
		/// Type 1 gives each side the files of the other and deletes nothing.
		/// </summary>
		[Fact]
		public void Type1SyncsBothWays()
		{
			Write(this.a, "a.txt", "a");
			Write(this.b, "sub/b.txt", "b");
			Task task = new Task("both", this.a, this.b, 60000, 1);
			task.Execute();
			WaitFor(task, "Sync Completed!");
			Assert.Equal("a", File.ReadAllText(Path.Combine(this.b, "a.txt")));
			Assert.Equal("b", File.ReadAllText(Path.Combine(this.a, "sub/b.txt")));
			Assert.True(File.Exists(Path.Combine(this.a, "a.txt")));
			Assert.True(File.Exists(Path.Combine(this.b, "sub/b.txt")));
		}

		/// <summary>
		/// Execute on a task never started syncs once; type 2 mirrors B to A.
		/// </summary>
		[Fact]
		public void ExecuteWithoutStartType2MirrorsBToA()
		{
			string old = Write(this.a, "old.txt", "old");
			Write(this.b, "sub/b.txt", "b");
			Task task = new Task("back", this.a, this.b, 60000, 2);
			task.Execute();
			WaitFor(task, "File Removed : " + old);
			Assert.False(task.Started);
			Assert.Equal("b", File.ReadAllText(Path.Combine(this.a, "sub/b.txt")));
			Assert.False(File.Exists(old));
		}

		/// <summary>
		/// Start syncs at once and on each tick, until Stop; a tick that meets a locked file fails
		/// alone, and later ticks sync again.
		/// </summary>
		[Fact]
		public void StartSyncsAtOnceAndOnEachIntervalUntilStop()
		{
			Write(this.a, "x.txt", "x");
			Task task = new Task("timer", this.a, this.b, 200, 0);
			task.Start();
			WaitFor(task, "Sync Completed! 1 action(s) performed.");
			Assert.True(task.Started);
			string late = Path.Combine(this.a, "late.txt");
			using (StreamWriter writer = new StreamWriter(new FileStream(late, FileMode.CreateNew, FileAccess.Write, FileShare.None)))
			{
				writer.Write("late");
				WaitFor(task, "Sync Failed : ");
			}
			WaitFor(task, "File Copied : " + Path.Combine(this.b, "late.txt"));
			task.Stop();
			Assert.False(task.Started);
			WaitFor(task, "Task Started!");
			WaitFor(task, "Task Stopped!");
			// Lets a tick that was already running end before the folders are removed.
			Thread.Sleep(500);
			Assert.Equal("late", File.ReadAllText(Path.Combine(this.b, "late.txt")));
		}

		/// <summary>
		/// TaskList adds, finds, removes and counts tasks; Clear stops a started task and lets its
		/// running sync end.
		/// </summary>
		[Fact]
		public void TaskListHoldsAndClearsTasks()
		{
			TaskList list = new TaskList();
			Task first = new Task("First", this.a, this.b, 60000, 0);
			Task second = new Task("second", this.a, this.b, 60000, 0);
			list.Add(first);
			list.Add(second);
			Assert.Equal(2, list.Count);
			Assert.Same(second, list[1]);
			Assert.Same(first, list["First"]);
			Assert.Null(list["first"]);
			Assert.Null(list["third"]);
			Assert.True(list.Contains("FIRST"));
			Assert.False(list.Contains("third"));

			list.Remove(first);
			Assert.False(list.Contains("First"));
			list.Remove(0);
			Assert.Equal(0, list.Count);

			for (int i = 0; i < 300; i++)
			{
				Write(this.a, i + ".txt", "x");
			}
			list.Add(first);
			first.Start();
			WaitFor(first, "File Copied : ");
			list.Clear();
			Assert.True(Logged(first, "Sync Completed! 300 action(s) performed."));
			Assert.False(first.Started);
			WaitFor(first, "Task Stopped!");
			Assert.Equal(0, list.Count);
		}
	}
}

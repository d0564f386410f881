using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Timers;

namespace F_Sync
{
	/// <summary>
	/// Named folder-sync job driven by a System.Timers.Timer. Each tick queues a sync on the thread
	/// pool, and every step is appended to Actions as a timestamped line.
	/// </summary>
	public class Task
	{
		private string name;
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		private string source;
		public string Folder_A
		{
			get
			{
				return source;
			}
			set
			{
				source = value;
			}
		}

		private string destination;
		public string Folder_B
		{
			get
			{
				return destination;
			}
			set
			{
				destination = value;
			}
		}

		private long creation_date;
		public long Creation_Date
		{
			get
			{
				return creation_date;
			}
			set
			{
				creation_date = value;
			}
		}

		public DateTime DateTime
		{
			get
			{
				return new DateTime(creation_date);
			}
		}

		private int interval;
		public int Interval
		{
			get
			{
				return interval;
			}
			set
			{
				interval = value;
				// Setting this before the timer field is initialized is not possible, since the
				// field is created inline. A value of 0 or below makes the timer throw.
				timer.Interval = value;
			}
		}

		private int type;
		public int Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		public bool Started
		{
			get
			{
				return timer.Enabled;
			}
		}

		private long lastSyncTime;
		public long LastSyncTime
		{
			get
			{
				return lastSyncTime;
			}
			set
			{
				lastSyncTime = value;
			}
		}

		private List<string> actions;
		public List<string> Actions
		{
			get
			{
				return actions;
			}
			set
			{
				actions = value;
			}
		}

		public struct Action
		{
			private string value;
			public string Value
			{
				get
				{
					return value;
				}
				set
				{
					this.value = value;
				}
			}


			public Action(string value)
			{
				this.value = value;
			}
		}

		private FileInfo[] fileinfo_A;
		private FileInfo[] fileinfo_B;

		private struct FileInfo
		{
			private string filename;
			public string Filename
			{
				get
				{
					return filename;
				}
			}

			private string path;
			public string Path
			{
				get
				{
					return path;
				}
			}

			private DateTime lastWriteTime;
			public DateTime LastWriteTime
			{
				get
				{
					return lastWriteTime;
				}
			}

			public FileInfo(string file, string path)
			{
				System.IO.FileInfo f = new System.IO.FileInfo(file);
				this.filename = f.Name;
				// Path becomes the folder relative to the root passed in, e.g. root C:\A and file
				// C:\A\sub\x.txt give "\sub". Files directly in the root give "".
				this.path = f.DirectoryName.Replace(path, "");
				this.lastWriteTime = f.LastWriteTime;
			}
		}
		private List<FileInfo> fileinfo = new List<FileInfo>();
		private bool isSyncing;
		private object syncLock = new object();


		private System.Timers.Timer timer = new System.Timers.Timer();

		/// <summary>
		///  Task object constructor.
		/// </summary>
		public Task()
		{
		}


		/// <summary>
		/// Task object constructor.
		/// </summary>
		/// <param name="name">Task reference name. (Must be Unique)</param>
		/// <param name="source">Folder to sync from</param>
		/// <param name="destination">Folder to sync to</param>
		/// <param name="interval">Time (in milliseconds) between each sync</param>
		public Task(string name, string source, string destination, int interval, int type)
		{
			this.name = name;
			this.source = source;
			this.destination = destination;
			this.interval = interval;
			this.creation_date = DateTime.Now.Ticks;
			this.actions = new List<string>();
			this.lastSyncTime = 0;
			this.timer.Interval = this.interval;
			this.type = type;
			this.AddAction("Task '" + this.name + "' created.");
		}


		/// <summary>
		/// Starts Syncing process
		/// </summary>
		public void Start()
		{
			this.AddAction("Task Started!");
			// The handler is attached on every Start and detached again by Stop.
			this.timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
			this.timer.Start();
			// Syncs once right away instead of waiting for the first interval.
			this.Execute();
		}


		/// <summary>
		/// Stops Syncing process
		/// </summary>
		public void Stop()
		{
			this.timer.Stop();
			this.timer.Elapsed -= new ElapsedEventHandler(Timer_Elapsed);
			this.AddAction("Task Stopped!");
		}


		/// <summary>
		/// Runs sync in its own thread
		/// </summary>
		public void Execute()
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback(StartSyncing));
		}


		/// <summary>
		/// Adds an action to the Task
		/// </summary>
		/// <param name="action">Action to add.</param>
		public void AddAction(string action)
		{
			// The sync thread and the caller's thread both log here; readers lock Actions as well.
			lock (this.Actions)
			{
				this.Actions.Add(DateTime.Now.ToString() + " - " + action);
			}
		}


		/// <summary>
		/// Stops and Removes Timer and fileinfo storage from memory
		/// </summary>
		public void Dispose()
		{
			this.timer.Stop();
			this.timer.Dispose();
			// Waits for a running sync to end before the file lists it uses are freed.
			lock (this.syncLock)
			{
				this.fileinfo_A = null;
				this.fileinfo_B = null;
				this.fileinfo.Clear();
				this.fileinfo = null;
			}
		}

		private void Timer_Elapsed(object obj, ElapsedEventArgs e)
		{
			// Two ticks can read the same Ticks value, and the second is then skipped.
			// LastSyncTime holds DateTime ticks of the last timer-started run.
			if (this.lastSyncTime != DateTime.Now.Ticks)
			{
				this.lastSyncTime = DateTime.Now.Ticks;
				this.Execute();
			}
		}

		private void StartSyncing(object obj)
		{
			// Runs that arrive while one is still syncing are dropped, not queued.
			if (Interlocked.Exchange(ref this.isSyncing, true)) { return; }
			lock (this.syncLock)
			{
				try
				{
					// Type 0 copies from Folder_A to Folder_B and mirrors deletions. Type 1 copies both
					// ways with no deletions. Type 2 mirrors from Folder_B to Folder_A. Any other value
					// does nothing.
					if (this.type == 0)
					{
						this.Sync(this.source, this.destination, false);
					}
					else if (this.type == 1)
					{
						this.Sync(this.source, this.destination, true);
					}
					else if (this.type == 2)
					{
						this.Sync(this.destination, this.source, false);
					}
				}
				catch (Exception e)
				{
					// A file that can't be read or written ends this run only; the next run tries again.
					this.AddAction("Sync Failed : " + e.Message);
				}
				finally
				{
					this.isSyncing = false;
				}
			}
		}

		/// <summary>
		/// Copies files from source that are missing in destination or older there. When twoWaySync
		/// is false, it then deletes destination files with no match in source.
		/// </summary>
		private void Sync(string source, string destination, bool twoWaySync)
		{
			// Start sync process
			string[] sourceFiles = Directory.GetFiles(source, "*.*", SearchOption.AllDirectories);
			fileinfo_A = new FileInfo[sourceFiles.Length];
			if (!Directory.Exists(destination))
			{
				Directory.CreateDirectory(destination);
			}
			string[] destinationFiles = Directory.GetFiles(destination, "*.*", SearchOption.AllDirectories);
			fileinfo_B = new FileInfo[destinationFiles.Length];

			int change_count = 0;

			for (int i = 0; i < sourceFiles.Length; i++)
			{
				fileinfo_A[i] = new FileInfo(sourceFiles[i], source);
				// Target path in destination, built from the file's relative folder plus its name.
				string fileA = destination + fileinfo_A[i].Path + Path.DirectorySeparatorChar + fileinfo_A[i].Filename;
				if (!File.Exists(fileA))
				{
					if (!Directory.Exists(destination + fileinfo_A[i].Path))
					{
						Directory.CreateDirectory(destination + fileinfo_A[i].Path);
					}
					File.Copy(sourceFiles[i], fileA);
					this.AddAction("File Copied : " + fileA);
					change_count += 1;
				}
				else
				{
					FileInfo f = new FileInfo(fileA, destination);
					// Only a strictly newer source copy overwrites. Equal or older times are left
					// alone.
					if (fileinfo_A[i].LastWriteTime.CompareTo(f.LastWriteTime) > 0)
					{
						File.Copy(sourceFiles[i], fileA, true);
						this.AddAction("File Updated : " + fileA);
						change_count += 1;
					}
				}
			}

			// Get updated Destination folder files and info
			destinationFiles = Directory.GetFiles(destination, "*.*", SearchOption.AllDirectories);
			fileinfo_B = new FileInfo[destinationFiles.Length];

			for (int i = 0; i < destinationFiles.Length; i++)
			{
				fileinfo_B[i] = new FileInfo(destinationFiles[i], destination);
			}

			if (twoWaySync)
			{
				// The reverse pass runs with twoWaySync false, so it deletes files in source that
				// are absent from destination. This nested call overwrites fileinfo_A and
				// fileinfo_B.
				Sync(destination, source, false);
			}
			else
			{
				// Remove any extra files from destination folder (Sync_B) that does not exists in source folder (Sync_A)
				for (int i = 0; i < fileinfo_B.Length; i++)
				{
					bool exists = false;
					for (int j = 0; j < fileinfo_A.Length; j++)
					{
						if (fileinfo_B[i].Filename == fileinfo_A[j].Filename && fileinfo_B[i].Path == fileinfo_A[j].Path)
						{
							exists = true;
						}
					}
					if (!exists)
					{
						String fileB = destination + fileinfo_B[i].Path + Path.DirectorySeparatorChar + fileinfo_B[i].Filename;
						if (File.Exists(fileB))
						{
							File.Delete(fileB);
							this.AddAction("File Removed : " + fileB);
							change_count += 1;
						}
						// Files in the root have an empty Path. Only subfolders left with no file
						// at any depth are removed, with any empty folders under them.
						if (fileinfo_B[i].Path.Trim() != "")
						{
							if (Directory.Exists(destination + fileinfo_B[i].Path))
							{
								if (Directory.GetFiles(destination + fileinfo_B[i].Path, "*.*", SearchOption.AllDirectories).Length == 0)
								{
									Directory.Delete(destination + fileinfo_B[i].Path, true);
									this.AddAction("Folder Removed : " + destination + fileinfo_B[i].Path);
									change_count += 1;
								}
							}
						}
					}
				}
			}

			// Validate if sync was completed correctly.
			int matched = 0;
			for (int i = 0; i < destinationFiles.Length; i++)
			{
				for (int j = 0; j < sourceFiles.Length; j++)
				{
					if (fileinfo_B[i].Filename == fileinfo_A[j].Filename && fileinfo_B[i].Path == fileinfo_A[j].Path
						&& fileinfo_B[i].LastWriteTime == fileinfo_A[j].LastWriteTime)
					{
						matched++;
					}
				}
			}
			// The completion line is only logged when every pair matches on name, folder and write
			// time and the counts are equal. An empty source never logs it.
			if (matched > 0 && matched == destinationFiles.Length && matched == sourceFiles.Length)
			{
				this.AddAction("Sync Completed! " + change_count + " action(s) performed.");
			}
		}
	}
}

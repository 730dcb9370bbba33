using System;
using System.IO;
using System.Threading;
using TalvoBex;
using Xunit;

namespace Tests.TalvoBex
{
	public class SafeFileStreamTests
	{
		[Fact]
		public void SecondOpenOfOnePathWaitsForTheFirstClose()
		{
			string path = SafeFileStream.GetTempFileName("sfs");
			using (SafeFileStream first = new SafeFileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
			{
				first.Open();
				Assert.False(TryOpenOnOtherThread(path));
				first.Close();
				Assert.True(TryOpenOnOtherThread(path));
			}
			File.Delete(path);
		}

		// An open that throws gives its lock back: Open and TryOpen both fail here, and the path
		// is still free for the next opener.
		[Fact]
		public void FailedOpenLeavesThePathFree()
		{
			string path = SafeFileStream.GetTempFile("sfs");
			using (SafeFileStream sfs = new SafeFileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.ReadWrite))
			{
				Assert.Throws<IOException>(() => sfs.Open());
				Assert.Throws<IOException>(() => sfs.TryOpen(TimeSpan.FromSeconds(1)));
				Assert.True(TryOpenOnOtherThread(path));
			}
			File.Delete(path);
		}

		// Another thread stands for another process: the lock is not re-entered.
		private static bool TryOpenOnOtherThread(string path)
		{
			bool opened = false;
			Thread thread = new Thread(() =>
			{
				using (SafeFileStream other = new SafeFileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					opened = other.TryOpen(TimeSpan.FromMilliseconds(200));
				}
			});
			thread.Start();
			thread.Join();
			return opened;
		}
	}
}

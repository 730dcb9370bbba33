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

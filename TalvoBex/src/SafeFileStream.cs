/*
 * Wraps a file stream so that opening a given path is serialised across processes, using a
 * system-wide named semaphore or, where those are unsupported, a named mutex. The constructor
 * finds or creates that handle and stores the open arguments. Open and TryOpen take the handle
 * before calling File.Open, and Close releases it after closing the stream. Static helpers build a
 * directory ACL that grants the world group full control, and create uniquely named temporary
 * files through the same locking path.
 */
using System;
using System.IO;
using System.Runtime.ConstrainedExecution;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace TalvoBex
{
	public class SafeFileStream : IDisposable
	{
		private Semaphore m_semaphore;

		// Where the platform has no named semaphores (Linux), a named mutex serialises the opens.
		private Mutex m_mutex;

		private Stream m_stream;

		private string m_path;

		private FileMode m_fileMode;

		private FileAccess m_fileAccess;

		private FileShare m_fileShare;

		public Stream UnderlyingStream
		{
			get
			{
				if (!IsOpen)
				{
					throw new InvalidOperationException("The underlying stream does not exist - try opening this stream.");
				}
				return m_stream;
			}
		}

		public bool IsOpen
		{
			get
			{
				return m_stream != null;
			}
		}

		public SafeFileStream(string path, FileMode mode, FileAccess access, FileShare share)
		{
			bool createdNew = false;
			bool globalSemaphoreNotFound = false;
			bool NoAccessToGlobalSemaphone = false;
			try
			{
				// The handle name is Global\ followed by the path with its backslashes turned to
				// slashes, because a backslash in a kernel object name is read as a namespace
				// separator.
				m_semaphore = Semaphore.OpenExisting(string.Format("Global\\{0}", path.Replace('\\', '/')));
			}
			catch (WaitHandleCannotBeOpenedException)
			{
				globalSemaphoreNotFound = true;
			}
			catch (UnauthorizedAccessException)
			{
				NoAccessToGlobalSemaphone = true;
			}
			catch (PlatformNotSupportedException)
			{
				m_mutex = new Mutex(false, string.Format("Global\\{0}", path.Replace('\\', '_').Replace('/', '_')));
			}
			// A semaphore created here starts with count 1 and maximum 1, so only one holder of
			// the path is allowed at a time. Its ACL denies the world group Modify and
			// Synchronize, but lets it read and change permissions.
			if (globalSemaphoreNotFound)
			{
				string accountName = ((NTAccount)new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount))).Value;
				SemaphoreSecurity semaphoreSecurity = new SemaphoreSecurity();
				SemaphoreAccessRule rule = new SemaphoreAccessRule(accountName, SemaphoreRights.Modify | SemaphoreRights.Synchronize, AccessControlType.Deny);
				semaphoreSecurity.AddAccessRule(rule);
				rule = new SemaphoreAccessRule(accountName, SemaphoreRights.ReadPermissions | SemaphoreRights.ChangePermissions, AccessControlType.Allow);
				semaphoreSecurity.AddAccessRule(rule);
				m_semaphore = SemaphoreAcl.Create(1, 1, string.Format("Global\\{0}", path.Replace('\\', '/')), out createdNew, semaphoreSecurity);
			}
			else if (NoAccessToGlobalSemaphone)
			{
				// When opening failed for lack of rights, the handle is reopened with only
				// permission rights. The deny rule is then swapped for an allow rule for Modify
				// and Synchronize, and the semaphore is reopened normally.
				m_semaphore = SemaphoreAcl.OpenExisting(string.Format("Global\\{0}", path.Replace('\\', '/')), SemaphoreRights.ChangePermissions | SemaphoreRights.ReadPermissions);
				SemaphoreSecurity security = m_semaphore.GetAccessControl();
				string user = ((NTAccount)new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount))).Value;
				SemaphoreAccessRule rule = new SemaphoreAccessRule(user, SemaphoreRights.Modify | SemaphoreRights.Synchronize, AccessControlType.Deny);
				security.RemoveAccessRule(rule);
				rule = new SemaphoreAccessRule(user, SemaphoreRights.Modify | SemaphoreRights.Synchronize, AccessControlType.Allow);
				security.AddAccessRule(rule);
				m_semaphore.SetAccessControl(security);
				m_semaphore = Semaphore.OpenExisting(string.Format("Global\\{0}", path.Replace('\\', '/')));
			}
			m_path = path;
			m_fileMode = mode;
			m_fileAccess = access;
			m_fileShare = share;
		}

		public void Open()
		{
			// Each instance holds at most one stream, so opening again before Close throws instead
			// of taking the handle a second time.
			if (m_stream != null)
			{
				throw new InvalidOperationException("The underlying stream does allready exist - can't open this stream again.");
			}
			(m_mutex ?? (WaitHandle)m_semaphore).WaitOne();
			try
			{
				m_stream = File.Open(m_path, m_fileMode, m_fileAccess, m_fileShare);
			}
			catch
			{
				// A failed open gives the count back, so later opens of the path do not block.
				if (m_mutex != null) m_mutex.ReleaseMutex(); else m_semaphore.Release();
				throw;
			}
		}

		public bool TryOpen(TimeSpan span)
		{
			if (m_stream != null)
			{
				throw new InvalidOperationException("The underlying stream does allready exist - can't open this stream again.");
			}
			// Returns false without opening the file when the handle is not obtained within span;
			// a failed File.Open releases the handle and rethrows.
			if ((m_mutex ?? (WaitHandle)m_semaphore).WaitOne(span))
			{
				try
				{
					m_stream = File.Open(m_path, m_fileMode, m_fileAccess, m_fileShare);
				}
				catch
				{
					if (m_mutex != null) m_mutex.ReleaseMutex(); else m_semaphore.Release();
					throw;
				}
				return true;
			}
			return false;
		}

		public void Close()
		{
			// The handle is released only when a stream was open, so repeated Close or Dispose
			// calls release it at most once.
			if (m_stream != null)
			{
				m_stream.Close();
				m_stream = null;
				if (m_mutex != null)
				{
					m_mutex.ReleaseMutex();
				}
				else
				{
					m_semaphore.Release();
				}
			}
		}

		public void Dispose()
		{
			Close();
			GC.SuppressFinalize(this);
		}

		public static explicit operator Stream(SafeFileStream sfs)
		{
			return sfs.UnderlyingStream;
		}

		public static DirectorySecurity DirSecEverybody(string parentFolder)
		{
			if (!Directory.Exists(parentFolder))
			{
				// A missing folder is created with the ACL built for its parent, recursing upward
				// until an existing ancestor is found; for a missing C:\a\b, C:\a is handled
				// first.
				DirSecEverybody(new DirectoryInfo(parentFolder).Parent.FullName).CreateDirectory(parentFolder);
			}
			FileSystemAccessRule ar = new FileSystemAccessRule((new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)) as NTAccount).ToString(), FileSystemRights.FullControl, AccessControlType.Allow);
			// Starts from the group section of the existing folder's security and adds full
			// control for the world group.
			DirectorySecurity directorySecurity = new DirectorySecurity(parentFolder, AccessControlSections.Group);
			directorySecurity.AddAccessRule(ar);
			return directorySecurity;
		}

		public static string GetTempFileName(string prefix = "")
		{
			// The name is the prefix, then the first eight hex digits of a new GUID, then .tmp,
			// placed in the user's temp folder.
			return Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N").Substring(0, 8) + ".tmp");
		}

		public static string GetTempFile(string prefix = "")
		{
			// CreateNew makes an empty file and throws if the name already exists; null is
			// returned when the handle is not obtained within five seconds.
			string tempFileName = GetTempFileName(prefix);
			using (SafeFileStream sfs = new SafeFileStream(tempFileName, FileMode.CreateNew, FileAccess.Write, FileShare.ReadWrite))
			{
				if (sfs.TryOpen(TimeSpan.FromSeconds(5.0)))
				{
					sfs.Close();
					return tempFileName;
				}
			}
			return null;
		}
	}
}

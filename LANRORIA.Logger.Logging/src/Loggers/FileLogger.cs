using System;
using System.IO;
using System.Threading;
using LANRORIA.Logger.Logging.Common.Pattern.Patterns;
using LANRORIA.Logger.Logging.EventFormatters;

namespace LANRORIA.Logger.Logging.Loggers
{
	/// <summary>
	/// Appends events, formatted by a PatternEventFormatter, to the file that a FilePathPattern
	/// names. A pattern with event or context properties is resolved again for each event, and
	/// the logger moves to the new file when the name changes. A directory named by a static
	/// path must exist; one that holds properties is created as needed.
	/// </summary>
	public sealed class FileLogger : Logger
	{
		private readonly FilePathPattern filePathPattern;
		private readonly PatternEventFormatter formatter;
		private string actualFilePath;
		private FileStream stream;
		private Timer flushTimer;

		internal FileLogger(string _filePathPattern, string _formatPattern)
		{
			this.filePathPattern = new FilePathPattern(_filePathPattern);
			this.formatter = new PatternEventFormatter(_formatPattern);
		}

		/// <summary>
		/// The file written to, resolved from the pattern when opened and on each event; null
		/// before the first open.
		/// </summary>
		public string ActualFilePath
		{
			get { return this.actualFilePath; }
		}

		public override void Open()
		{
			lock (this.monitor)
			{
				if (this.stream == null)
				{
					OpenFile(this.filePathPattern.Format(new Event(Level.All, null, null, null, null, null, IsContextEnabled ? new Context() : null)));
				}
				if (this.flushTimer == null && AutoFlushInterval > 0)
				{
					int period = AutoFlushInterval * 1000;
					this.flushTimer = new Timer(Flush, null, period, period);
				}
			}
		}

		public override void Close()
		{
			lock (this.monitor)
			{
				if (this.flushTimer != null)
				{
					this.flushTimer.Dispose();
					this.flushTimer = null;
				}
				CloseFile();
			}
		}

		protected override void Write(Event _event)
		{
			if (this.stream == null || !this.filePathPattern.IsFilePathStatic)
			{
				string path = this.filePathPattern.Format(_event);
				if (this.stream == null || path != this.actualFilePath)
				{
					CloseFile();
					OpenFile(path);
				}
			}

			byte[] bytes = this.formatter.Encoding.GetBytes(this.formatter.Format(_event));
			this.stream.Write(bytes, 0, bytes.Length);

			if (AutoFlushInterval <= 0 || (IsExceptionAutoFlushEnabled && _event.Level == Level.Exception))
			{
				this.stream.Flush();
			}
		}

		private void OpenFile(string _path)
		{
			if (!this.filePathPattern.IsDirectoryPathStatic)
			{
				string directory = Path.GetDirectoryName(_path);
				if (!string.IsNullOrEmpty(directory))
				{
					Directory.CreateDirectory(directory);
				}
			}

			this.stream = new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
			this.actualFilePath = _path;
		}

		private void CloseFile()
		{
			if (this.stream != null)
			{
				this.stream.Flush();
				this.stream.Dispose();
				this.stream = null;
			}
		}

		private void Flush(object _state)
		{
			lock (this.monitor)
			{
				if (this.stream != null)
				{
					this.stream.Flush();
				}
			}
		}
	}
}

// Stands in for the Windows Service Control Manager as seen through
// System.ServiceProcess.ServiceController (package System.ServiceProcess.ServiceController), which
// works only on Windows. Compiled into BelraVel only when not building on Windows.
// The installed services are named by the environment variable BRAREMEX_SERVICES (names separated
// by commas or semicolons); unset or empty means no service is installed. Every service starts
// Running; Stop and Start change its state for the whole process, and Status shows the state read
// at the first look or at the last Refresh, as the real class does.

using System.Collections.Generic;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		StartPending = 2,
		StopPending = 3,
		Running = 4,
		ContinuePending = 5,
		PausePending = 6,
		Paused = 7
	}

	public class ServiceController
	{
		public const string ServicesVariable = "BRAREMEX_SERVICES";

		// State of each installed service, shared by every controller in the process.
		private static readonly Dictionary<string, ServiceControllerStatus> states =
			new Dictionary<string, ServiceControllerStatus>(StringComparer.OrdinalIgnoreCase);

		private ServiceControllerStatus? status;

		private ServiceController(string name)
		{
			ServiceName = name;
		}

		public string ServiceName { get; private set; }

		public ServiceControllerStatus Status
		{
			get
			{
				if (status == null)
				{
					status = State;
				}
				return status.Value;
			}
		}

		public bool CanStop
		{
			get { return Status == ServiceControllerStatus.Running; }
		}

		private ServiceControllerStatus State
		{
			get
			{
				lock (states)
				{
					ServiceControllerStatus state;
					return states.TryGetValue(ServiceName, out state) ? state : ServiceControllerStatus.Running;
				}
			}
			set
			{
				lock (states)
				{
					states[ServiceName] = value;
				}
			}
		}

		public static ServiceController[] GetServices()
		{
			List<ServiceController> services = new List<ServiceController>();
			string names = Environment.GetEnvironmentVariable(ServicesVariable) ?? "";
			foreach (string name in names.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				services.Add(new ServiceController(name));
			}
			return services.ToArray();
		}

		public void Refresh()
		{
			status = null;
		}

		public void Stop()
		{
			if (State != ServiceControllerStatus.Running)
			{
				throw new InvalidOperationException("Cannot stop " + ServiceName + " service: it is not running.");
			}
			State = ServiceControllerStatus.Stopped;
		}

		// Stop and Start take effect at once here, so the state either is the one asked for or
		// never becomes it.
		public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
		{
			if (State != desiredStatus)
			{
				throw new TimeoutException("Time out has expired and the operation has not been completed.");
			}
		}

		public void Start()
		{
			if (State != ServiceControllerStatus.Stopped)
			{
				throw new InvalidOperationException("Cannot start " + ServiceName + " service: an instance of it is already running.");
			}
			State = ServiceControllerStatus.Running;
		}
	}
}

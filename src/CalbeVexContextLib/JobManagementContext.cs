/*
 * Adapts an SdkServer to the IJobManagement API. Calls check initialization, look up the named
 * machine and job, then forward to the server. Server events are filtered by the registered state
 * masks and passed to the single handler of each kind. Failures return false or an empty list and
 * leave the reason in LastStatus. Loading and running finish on server worker threads, so their
 * results come through handlers rather than return values.
 */
namespace Calbevex.JobManagement {

	using ExtApp;
	using ExtApp.Machine;
	using ExtApp.Job;
	using System.Collections.Generic;
	using System.IO;

	/// <summary>
	/// The job management API on the SDKServer: its machines, their jobs and their events.
	/// </summary>
	public class JobManagementContext : IJobManagement {

		/// <summary>
		/// Timeout in milliseconds given to the production run and job starting handlers
		/// </summary>
		public const int StartingTimeout = 30000;

		/// <summary>
		/// ApiStatus is immutable, so this one instance serves every successful call.
		/// </summary>
		private static readonly IApiStatus OK = new ApiStatus(AppStatus.OK, "OK");

		private readonly SdkServer server;
		private Delegates.MachineStateChangedDelegate machineStateChangedHandler;
		/// <summary>
		/// OnMachineChanged calls the handler only when the machine's status shares a bit with this
		/// mask.
		/// </summary>
		private MachineState machineStates;
		private Delegates.JobStateChangedDelegate jobStateChangedHandler;
		private JobState jobStates;
		private Delegates.FileLoadCompleteDelegate fileLoadCompleteHandler;
		private Delegates.ProductionRunStartingDelegate productionRunStartingHandler;
		private Delegates.JobStartingDelegate jobStartingHandler;
		private Delegates.DisconnectedDelegate disconnectedHandler;

		/// <summary>
		/// Makes the API on the SDKServer; Initialize must be called before the other APIs.
		/// </summary>
		public JobManagementContext(SdkServer server) {
			this.server = server;
			// Subscribed for the context's lifetime; several contexts on one server each receive
			// every event.
			server.MachineChanged += OnMachineChanged;
			server.JobChanged += OnJobChanged;
			server.Stopped += OnStopped;
		}

		public bool IsInitialized { get; private set; }

		public IApiStatus LastStatus { get; private set; } = OK;

		public void SetEventHandler(Delegates.MachineStateChangedDelegate machineStateChangedHandler) {
			// All bits set, so any nonzero machine status passes the filter.
			SetEventHandler(machineStateChangedHandler, (MachineState)~0);
		}

		public void SetEventHandler(Delegates.MachineStateChangedDelegate machineStateChangedHandler, MachineState states) {
			this.machineStateChangedHandler = machineStateChangedHandler;
			machineStates = states;
		}

		public void SetEventHandler(Delegates.JobStateChangedDelegate jobStateChangedHandler) {
			SetEventHandler(jobStateChangedHandler, (JobState)~0);
		}

		public void SetEventHandler(Delegates.JobStateChangedDelegate jobStateChangedHandler, JobState states) {
			this.jobStateChangedHandler = jobStateChangedHandler;
			jobStates = states;
		}

		public void SetEventHandler(Delegates.FileLoadCompleteDelegate fileLoadCompleteHander) {
			fileLoadCompleteHandler = fileLoadCompleteHander;
		}

		public void SetEventHandler(Delegates.ProductionRunStartingDelegate productionRunStartingHandler) {
			this.productionRunStartingHandler = productionRunStartingHandler;
		}

		public void SetEventHandler(Delegates.JobStartingDelegate jobStartingHandler) {
			this.jobStartingHandler = jobStartingHandler;
		}

		public void SetEventHandler(Delegates.DisconnectedDelegate disconnectedHandler) {
			this.disconnectedHandler = disconnectedHandler;
		}

		public IList<IMachineStatus> Initialize() {
			List<IMachineStatus> machines = new List<IMachineStatus>();
			// Unlike GetMachines this keeps Disconnected machines; each status is taken at this
			// moment.
			foreach (CardMachine machine in server.InitSession()) machines.Add(new MachineStatus(machine));
			IsInitialized = true;
			LastStatus = OK;
			return machines;
		}

		public IList<IMachineStatus> GetMachines() {
			List<IMachineStatus> machines = new List<IMachineStatus>();
			if (!CheckInitialized()) return machines;
			foreach (CardMachine machine in server.Machines) {
				// Leaves out machines with the Disconnected bit, which server Stop sets.
				if ((machine.Status & CardMachine.Disconnected) == 0) machines.Add(new MachineStatus(machine));
			}
			return machines;
		}

		public bool LoadJob(string machineName, string dataFilePath) {
			return LoadJob(machineName, dataFilePath, null, null);
		}

		public bool LoadJob(string machineName, string dataFilePath, string jobSetupName) {
			return LoadJob(machineName, dataFilePath, jobSetupName, null);
		}

		public bool LoadJob(string machineName, string dataFilePath, string jobSetupName, string groupName) {
			CardMachine machine = FindMachine(machineName);
			if (machine == null) return false;
			// Checked here so a missing file fails synchronously, before any worker thread starts.
			if (!File.Exists(dataFilePath)) return Fail("Data file not found: " + dataFilePath);
			server.LoadFile(machine, dataFilePath, jobSetupName, groupName,
				(jobIDs, wasSuccessful, errorMessage) => fileLoadCompleteHandler?.Invoke(machineName, dataFilePath, jobIDs, wasSuccessful, errorMessage));
			return true;
		}

		public bool StartJob(string machineName, string jobID, RunMode runMode, bool remakeRecords, Delegates.StartJobCompleteDelegate startJobCompleteHandler, object data) {
			CardMachine machine = FindMachine(machineName);
			LoadedJob job = FindJob(machine, jobID);
			if (job == null) return false;
			// Runs on the caller's thread before the server sees the job. The production run
			// handler gets a one-job list, and the short-circuit skips the job starting handler
			// once the first handler cancels. Cancel leaves the job as it was, tells the
			// completion handler Cancel and still returns true.
			if ((productionRunStartingHandler != null && productionRunStartingHandler(new List<IJobStatus> { job }, StartingTimeout) == AppStatus.Cancel)
			    || (jobStartingHandler != null && jobStartingHandler(job, StartingTimeout) == AppStatus.Cancel)) {
				startJobCompleteHandler?.Invoke(machineName, jobID, new ApiStatus(AppStatus.Cancel, "Cancelled"), data);
				return true;
			}
			// The server marks the job Running before returning, so a repeated StartJob or
			// DeleteJob is refused at once. The completion runs on the worker thread after the
			// Running events and before any product is counted.
			server.Run(machine, job, (int)runMode, remakeRecords, () => startJobCompleteHandler?.Invoke(machineName, jobID, OK, data));
			return true;
		}

		public IList<IJobStatus> GetJobs(string machineName) {
			CardMachine machine = FindMachine(machineName);
			// An unknown machine or an uninitialized context gives an empty list, with the reason
			// in LastStatus.
			return machine == null ? new List<IJobStatus>() : machine.GetJobs();
		}

		public bool DeleteJob(string machineName, string jobID) {
			CardMachine machine = FindMachine(machineName);
			LoadedJob job = FindJob(machine, jobID);
			if (job == null) return false;
			machine.DeleteJob(job);
			return true;
		}

		public bool LogEvent(string machineName, EventType eventType, string message) {
			return LogEvent(machineName, eventType, message, "0");
		}

		public bool LogEvent(string machineName, EventType eventType, string message, string errorCode) {
			CardMachine machine = FindMachine(machineName);
			if (machine == null) return false;
			machine.Log(eventType, errorCode, message);
			return true;
		}

		private bool CheckInitialized() {
			// Every machine lookup starts here, so each successful lookup call resets LastStatus
			// to OK.
			LastStatus = IsInitialized ? OK : new ApiStatus(AppStatus.Error, "Not initialized: call Initialize first");
			return IsInitialized;
		}

		// The named machine; else null, with LastStatus saying why
		private CardMachine FindMachine(string machineName) {
			if (!CheckInitialized()) return null;
			CardMachine machine = server.Find(machineName);
			if (machine == null) Fail("Unknown machine: " + machineName);
			return machine;
		}

		// The job, if not running, on the machine found by FindMachine; else null
		private LoadedJob FindJob(CardMachine machine, string jobID) {
			if (machine == null) return null;
			LoadedJob job = machine.FindJob(jobID);
			// An unknown job leaves job null, so null is returned with only the message set.
			if (job == null) Fail("Unknown job " + jobID + " on machine " + machine.Name);
			else if ((job.State & JobState.Running) != 0) {
				Fail("Job " + jobID + " is already running on machine " + machine.Name);
				return null;
			}
			return job;
		}

		private bool Fail(string message) {
			LastStatus = new ApiStatus(AppStatus.Error, message);
			return false;
		}

		private void OnMachineChanged(CardMachine machine) {
			// The native status int is cast unchanged, so its bits are tested as MachineState
			// flags.
			if (machineStateChangedHandler != null && ((MachineState)machine.Status & machineStates) != 0) machineStateChangedHandler(new MachineStatus(machine));
		}

		private void OnJobChanged(CardMachine machine, LoadedJob job) {
			// The live LoadedJob is passed, so the handler sees fields the server keeps updating.
			if (jobStateChangedHandler != null && (job.State & jobStates) != 0) jobStateChangedHandler(job);
		}

		private void OnStopped() {
			// Cleared before the handler runs, so the handler and any later call see the context
			// uninitialized until Initialize runs again.
			IsInitialized = false;
			disconnectedHandler?.Invoke();
		}

		private class ApiStatus : IApiStatus {
			public ApiStatus(AppStatus status, string message) {
				Status = status;
				Message = message;
			}
			public AppStatus Status { get; private set; }
			public string Message { get; private set; }
		}
	}
}

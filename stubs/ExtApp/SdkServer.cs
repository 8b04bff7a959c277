// Stand-in for Calbevex's ExtApp SDK and the SDKServer (site driver) with its machines, in memory; not the vendor's code.
namespace ExtApp {

	using ExtApp.Job;
	using ExtApp.Machine;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Threading;

	/// <summary>The SDKServer process: it commands its machines, loads and runs their jobs and tells their changes</summary>
	public class SdkServer {
		// Native run modes
		private const int ProductsOnly = 0x00, CarriersOnly = 0x01;

		public readonly List<CardMachine> Machines;

		/// <summary>Raised when a machine's status changes, when a job's state changes, and when the server stops</summary>
		public event Action<CardMachine> MachineChanged;
		public event Action<CardMachine, LoadedJob> JobChanged;
		public event Action Stopped;

		public SdkServer(params CardMachine[] machines) {
			Machines = new List<CardMachine>(machines);
		}

		/// <summary>Opens the session: the machines the client is logged in to</summary>
		public IList<CardMachine> InitSession() {
			return Machines;
		}

		public CardMachine Find(string machineName) {
			return Machines.Find(machine => machine.Name == machineName);
		}

		/// <summary>Stops the server: each machine turns Disconnected</summary>
		public void Stop() {
			foreach (CardMachine machine in Machines) SetStatus(machine, CardMachine.Disconnected);
			Stopped?.Invoke();
		}

		/// <summary>Loads a data file's jobs onto the machine on a worker thread, then calls back with the job IDs or an error</summary>
		public void LoadFile(CardMachine machine, string dataFilePath, string jobSetupName, string groupName, Action<IList<string>, bool, string> loaded) {
			new Thread(() => {
				string model = jobSetupName == null || jobSetupName == "DATA_FILE_PATH" ? Path.GetFileNameWithoutExtension(dataFilePath) : jobSetupName;
				string delineation = File.ReadAllText(dataFilePath).Contains("\r\n") ? "CRLF" : "LF";
				List<string> jobIDs = new List<string>();
				List<LoadedJob> jobs = new List<LoadedJob>();
				foreach (List<string[]> records in Read(dataFilePath)) {
					jobIDs.Add(records[0][0]);
					jobs.Add(new LoadedJob { Name = records[0][0], State = JobState.Online, Model = model, DataFilePath = dataFilePath,
						RecordDelineationType = delineation, GroupName = groupName, Records = records });
				}
				if (jobs.Count == 0) {
					loaded(jobIDs, false, "No record in data file " + dataFilePath);
					return;
				}
				lock (machine.Jobs) machine.Jobs.AddRange(jobs);
				foreach (LoadedJob job in jobs) JobChanged?.Invoke(machine, job);
				loaded(jobIDs, true, null);
			}).Start();
		}

		/// <summary>Runs a loaded job on a worker thread, calling back once the machine has started it</summary>
		public void Run(CardMachine machine, LoadedJob job, int runMode, bool remakeRecords, Action started) {
			job.State = JobState.Running;
			new Thread(() => {
				if (remakeRecords) job.Records = Read(job.DataFilePath).Find(records => records[0][0] == job.Name);
				job.GoodProducts = job.BadProducts = job.StartProductCarrier = job.EndProductCarrier = job.LastProductCarrierAdded = 0;
				if (runMode != ProductsOnly) {
					job.StartProductCarrier = machine.LastCarrier + 1;
					job.EndProductCarrier = machine.LastCarrier + job.Records.Count;
				}
				SetStatus(machine, CardMachine.Online | CardMachine.Running);
				SetState(machine, job, JobState.Running);
				started();
				ProductCounter counter;
				lock (machine.Counters) if (!machine.Counters.TryGetValue(job.Model, out counter)) machine.Counters[job.Model] = counter = new ProductCounter { ProductType = job.Model };
				for (int i = 0; i < job.Records.Count; i++) {
					string[] record = job.Records[i];
					if (runMode != ProductsOnly) job.LastProductCarrierAdded = ++machine.LastCarrier;
					if (runMode != CarriersOnly) {
						int emptyField = Array.IndexOf(record, "", 1);
						counter.Picked++;
						if (emptyField < 0) {
							job.GoodProducts++;
							counter.Good++;
						} else {
							job.BadProducts++;
							counter.Rejects++;
							if (Array.FindLastIndex(record, field => field.Length > 0) == 0) counter.ReusableRejects++;
							job.LastProductErrorMessage = "Record " + (i + 1) + " of job " + job.Name + ": data field " + emptyField + " is empty";
						}
					}
					job.Status = "Product " + (i + 1) + " of " + job.Records.Count;
					SetState(machine, job, JobState.Running);
				}
				SetState(machine, job, JobState.Done);
				SetStatus(machine, CardMachine.Online | CardMachine.Idle);
			}).Start();
		}

		private void SetStatus(CardMachine machine, int status) {
			machine.Status = status;
			MachineChanged?.Invoke(machine);
		}

		private void SetState(CardMachine machine, LoadedJob job, JobState state) {
			job.State = state;
			JobChanged?.Invoke(machine, job);
		}

		// The data file's records, grouped by job ID in order of first appearance
		private static List<List<string[]>> Read(string dataFilePath) {
			List<List<string[]>> jobs = new List<List<string[]>>();
			foreach (string line in File.ReadAllLines(dataFilePath)) {
				if (line.Trim().Length == 0) continue;
				string[] record = line.Split(',');
				List<string[]> records = jobs.Find(job => job[0][0] == record[0]);
				if (records == null) jobs.Add(records = new List<string[]>());
				records.Add(record);
			}
			return jobs;
		}
	}

	/// <summary>A stand-in card-production machine served by the SDKServer</summary>
	public class CardMachine {
		/// <summary>Native status bits</summary>
		public const int Online = 0x01, Idle = 0x02, Running = 0x08, Disconnected = 0x100;

		/// <summary>Identity of the machine</summary>
		public readonly string Name, SerialNumber, Model, Version, FixLevel;
		/// <summary>Native status: a sum of status bits</summary>
		public int Status = Online | Idle;
		/// <summary>Modules, production counters per product type, and the tracking log (a line an event)</summary>
		public readonly List<Module> Modules;
		public readonly Dictionary<string, ProductCounter> Counters = new Dictionary<string, ProductCounter>();
		public readonly List<string> TrackingLog = new List<string>();
		internal readonly List<LoadedJob> Jobs = new List<LoadedJob>();
		internal int LastCarrier;

		public CardMachine(string name, string serialNumber, string model, string version, string fixLevel, params Module[] modules) {
			Name = name;
			SerialNumber = serialNumber;
			Model = model;
			Version = version;
			FixLevel = fixLevel;
			Modules = new List<Module>(modules);
		}

		public LoadedJob FindJob(string jobID) {
			lock (Jobs) return Jobs.Find(job => job.Name == jobID);
		}

		public List<IJobStatus> GetJobs() {
			lock (Jobs) return new List<IJobStatus>(Jobs);
		}

		public void DeleteJob(LoadedJob job) {
			lock (Jobs) Jobs.Remove(job);
		}

		public void Log(EventType eventType, string errorCode, string message) {
			lock (TrackingLog) TrackingLog.Add(eventType + " " + errorCode + ": " + message);
		}
	}

	/// <summary>A job loaded on a stand-in machine, with its records</summary>
	public class LoadedJob : IJobStatus {
		public string Name { get; set; }
		public JobState State { get; set; }
		public string Model { get; set; }
		public string DataFilePath { get; set; }
		public string RecordDelineationType { get; set; }
		public int TotalProducts { get { return Records.Count; } }
		public int GoodProducts { get; set; }
		public int BadProducts { get; set; }
		public string Status { get; set; }
		public int StartProductCarrier { get; set; }
		public int EndProductCarrier { get; set; }
		public int LastProductCarrierAdded { get; set; }
		public string LastProductErrorMessage { get; set; }
		internal string GroupName;
		// Records: the job ID, then the data fields
		internal List<string[]> Records;
	}

	/// <summary>A module of a stand-in machine; a smart card module holds stations</summary>
	public class Module {
		/// <summary>Module name, and its smart card stations (none for other modules)</summary>
		public readonly string Name;
		public readonly List<ISmartCardStationConfig> Stations = new List<ISmartCardStationConfig>();

		public Module(string name, params string[] stations) {
			Name = name;
			foreach (string station in stations) Stations.Add(new Station(station));
		}
	}

	// A station of a stand-in smart card module
	internal class Station : ISmartCardStationConfig {
		public Station(string name) { Name = name; }
		public string Name { get; private set; }
	}

	/// <summary>Production counters of a machine for one product type</summary>
	public class ProductCounter {
		/// <summary>Product type (the job's model) and its counts of products picked, good, rejected and rejected but reusable</summary>
		public string ProductType;
		public int Picked, Good, Rejects, ReusableRejects;
	}
}

// Stand-in for Calbevex's ExtApp SDK and the SDKServer (site driver) with its machines, in memory; not the vendor's code.
namespace ExtApp {

	/// <summary>Answer of an application handler, or the outcome of an API call</summary>
	public enum AppStatus {
		/// <summary>Go on</summary>
		OK,
		/// <summary>The operator cancelled</summary>
		Cancel,
		/// <summary>The call failed</summary>
		Error
	}

	/// <summary>Status of an API call</summary>
	public interface IApiStatus {
		/// <summary>Outcome of the call</summary>
		AppStatus Status { get; }
		/// <summary>Why the call failed or was cancelled</summary>
		string Message { get; }
	}

	/// <summary>Source of the status of its last API call</summary>
	public interface IApiStatusSource {
		/// <summary>Status of the last API call</summary>
		IApiStatus LastStatus { get; }
	}

	/// <summary>Type of a tracking-log event</summary>
	public enum EventType {
		Information,
		Warning,
		Error
	}
}

namespace ExtApp.Job {

	using System;

	/// <summary>The states of a job, as the JobStateChanged comment names them.  Jobs can have more than one.</summary>
	[Flags]
	public enum JobState {
		Online = 0x01,
		Used = 0x02,
		Ejected = 0x04,
		PartiallyEjected = 0x08,
		Remade = 0x10,
		NotUsed = 0x20,
		Running = 0x40,
		Done = 0x80
	}

	/// <summary>State of a job on a machine: its name is its ID; the JobStateChanged comment says which fields each state fills</summary>
	public interface IJobStatus {
		string Name { get; }
		JobState State { get; }
		string Model { get; }
		string DataFilePath { get; }
		string RecordDelineationType { get; }
		int TotalProducts { get; }
		int GoodProducts { get; }
		int BadProducts { get; }
		string Status { get; }
		int StartProductCarrier { get; }
		int EndProductCarrier { get; }
		int LastProductCarrierAdded { get; }
		string LastProductErrorMessage { get; }
	}
}

namespace ExtApp.Machine {

	/// <summary>A module of a machine</summary>
	public interface IModule {
		string Name { get; }
	}

	/// <summary>A station of a smart card module</summary>
	public interface ISmartCardStationConfig {
		string Name { get; }
	}
}

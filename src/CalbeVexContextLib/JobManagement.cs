namespace Calbevex.JobManagement {

    using ExtApp;
    using ExtApp.Machine;
    using ExtApp.Job;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Delegate definitions used in the JobManagement API
    /// </summary>
    public class Delegates {

		/// <summary>
		/// Signature of method to call on completion of starting a job
		/// </summary>
		/// <param name="machineName">Name of Machine associated with the started job</param>
		/// <param name="jobID">Name of Job that was started</param>
		/// <param name="status">API return status</param>
		/// <param name="data">External data associated with request</param>
		public delegate void StartJobCompleteDelegate(string machineName, string jobID, IApiStatus status, object data);

	    /// <summary>
	    /// Signature of handler for each state change.
	    /// The actual access for these fields on the Job based on the JobState:
	    /// - Online model: Name, Model, DataFilePath, RecordDelineationType
	    /// - Used model: TotalProducts, GoodProducts, BadProducts
	    /// - Ejected model: TotalProducts, GoodProducts, BadProducts
	    /// - Partially Ejected model: TotalProducts, GoodProducts, BadProducts
	    /// - Remade model: TotalProducts, GoodProducts, BadProducts
	    /// - Not Used model: TotalProducts, GoodProducts, BadProducts
	    /// - Running model: Status, StartProductCarrier, EndProductCarrier, LastProductCarrierAdded, TotalProducts, GoodProducts, BadProducts, LastProductErrorMessage
	    /// - Done model: TotalProducts, GoodProducts, BadProducts
	    /// </summary>
	    /// <param name="job">state for job</param>
	    public delegate void JobStateChangedDelegate(IJobStatus job);
		
		/// <summary>
		/// Signature of handler for machine state changes.
		/// The actual access for these fields on the Machine based on the MachineState:
		/// - Disconnected: Name, Model, Version, FixLevel, SerialNumber
		/// - Connected: all others
		/// </summary>
		/// <param name="machine">state of the machine</param>
		public delegate void MachineStateChangedDelegate(IMachineStatus machine);
	    
	    /// <summary>
	    /// Signature of handler for file loading
	    /// </summary>
	    /// <param name="machineName">name of machine associated with request</param>
	    /// <param name="dataFilePath">path to load file on local machine</param>
	    /// <param name="jobIDs">list of jobs within file</param>
	    /// <param name="wasSuccessful">TRUE if file load was successful, FALSE otherwise</param>
	    /// <param name="errorMessage">on failure, the error reported</param>
	    public delegate void FileLoadCompleteDelegate(string machineName, String dataFilePath, IList<string> jobIDs, bool wasSuccessful, string errorMessage);

		/// <summary>
		/// Signature of handler for starting a production run.  AppStatus.OK or AppStatus.Cancel received
		/// via the callback indicates that the operator made a selection.  The origin of the production
		/// run request is in the method call that initiated the start request.
		/// **NOTE: the handler can *not* call into methods on the job management interface on this call back.**
		/// </summary>
		/// <param name="jobs">jobs that will be started</param>
		/// <param name="timeout">timeout for the display in milliseconds</param>
		public delegate AppStatus ProductionRunStartingDelegate(IList<IJobStatus> jobs, int timeout);
	    
	
	    /// <summary>
	    /// Signature of handler for starting a job.  This method is called just before the job is
	    /// sent to the machine to be run.  AppStatus.OK or AppStatus.Cancel is expected by the
	    /// driver on return.  The origin of the production run request is in the method call that
	    /// initiated the start request.
		/// **NOTE: the handler can *not* call into methods on the job management interface on this call back.**
	    /// </summary>
	    /// <param name="job">job that will be started</param>
	    /// <param name="timeout">timeout for the display in milliseconds</param>
	    public delegate AppStatus JobStartingDelegate(IJobStatus job, int timeout);

	    /// <summary>
	    /// Signature of handler for disconnected event.
	    /// </summary>
	    public delegate void DisconnectedDelegate();
		
	}

	/// <summary>
	/// The primary API interface for Calbevex's ExtApp C# api.
	/// </summary>
	public interface IJobManagement : IApiStatusSource {

        /// <summary>
        /// Retrieves a value describing whether or not the interface has been initialized
        /// </summary>
        bool IsInitialized { get; }

		#region Event-handling APIs

	    /// <summary>
	    /// Sets the callback handler for machine state changes.  Handler is triggered for all machine states.
	    /// </summary>
	    /// <param name="machineStateChangedHandler">handler to call for machine state change</param>
		void SetEventHandler(Delegates.MachineStateChangedDelegate machineStateChangedHandler);

	    /// <summary>
	    /// Sets the callback handler for each machine state change
	    /// </summary>
	    /// <param name="machineStateChangedHandler">handler to call for machine state change</param>
	    /// <param name="states">machine states which will trigger the handler (ie (MachineState.Unknown|MachineState.Starting))</param>
		void SetEventHandler(Delegates.MachineStateChangedDelegate machineStateChangedHandler, MachineState states);

	    /// <summary>
	    /// Sets the callback handler for all job states
	    /// </summary>
	    /// <param name="jobStateChangedHandler">handler to call for job state change</param>
	    void SetEventHandler(Delegates.JobStateChangedDelegate jobStateChangedHandler);

	    /// <summary>
	    /// Sets the callback handler for each job state change
	    /// </summary>
	    /// <param name="jobStateChangedHandler">handler to call for job state change</param>
	    /// <param name="states">job states which will trigger the handler (ie (JobState.Online|JobState.Running))</param>
	    void SetEventHandler(Delegates.JobStateChangedDelegate jobStateChangedHandler, JobState states);
	    
	
	    /// <summary>
	    /// Sets the callback handler for loading a file
	    /// </summary>
	    /// <param name="fileLoadCompleteHander">handler to call once file is loaded</param>
	    void SetEventHandler(Delegates.FileLoadCompleteDelegate fileLoadCompleteHander);
	    
	    /// <summary>
	    /// Sets the callback handler for starting a production run on a machine.  This is called prior to
	    /// prompting the user with the selection dialog.  This callback is optional.
	    /// </summary>
	    /// <param name="productionRunStartingHandler">handler that is called prior to prompting the user with selection dialog</param>
		void SetEventHandler(Delegates.ProductionRunStartingDelegate productionRunStartingHandler);
	    
	    /// <summary>
	    /// Sets the callback handler for starting a job on a machine.  This is called just before the job
	    /// is sent to the machine to be run.  This callback is optional.
	    /// </summary>
	    /// <param name="jobStartingHandler">handler that is called just before the job is started.  This callback is optional</param>
	    void SetEventHandler(Delegates.JobStartingDelegate jobStartingHandler);

        /// <summary>
        /// Sets the callback handler for the connection being lost to the site driver
        /// </summary>
        /// <param name="disconnectedHandler">handler that is called when the SDKServer process is detected as stopped</param>
        void SetEventHandler(Delegates.DisconnectedDelegate disconnectedHandler);

		#endregion Event-handling APIs
		
		#region Machine APIs

	    /// <summary>
	    /// Initializes the API.  This must be called prior to calling any other APIs. <p/>
		/// From the Calbevex ExtApp user manual:<br/>
		/// <p><b>Calbevex_InitSession.</b><br/> Before any other API calls can be made, this method must be called.
		/// Only the generic methods can be called before this method. The return value is a list of structures
		/// containing the Machine.GetInfo results for each machine the client is currently logged in to.
		/// Additional Machine.GetInfo calls or Machine.Disconnect calls are not needed to retrieve the status
		/// on any of the listed machines. If any machines are reported as MACHINE_STATUS_CONNECTED,
		/// Machine.Disconnect must be called for those machines when the external application is ready to exit.</p>
	    /// </summary>
	    IList<IMachineStatus> Initialize();
	    
	    /// <summary>
		/// Returns the list of machines for the external application is currently connected to.
	    /// </summary>
		IList<IMachineStatus> GetMachines();
		
		#endregion Machine APIs


		#region Job APIs
	    /// <summary>
        /// Loads the specified job file from local storage.  The file may be a .txt, .sef, or zip file.
        /// Asynchronous event to indicate the file has loaded is vi the SetEventHandler method can be called
        /// to capture this event.
	    /// </summary>
	    /// <param name="machineName">machine to load jobs on</param>
        /// <param name="dataFilePath">path to job data file on local system</param>
	    /// <returns>success or failure to begin loading the data file</returns>
		bool LoadJob(string machineName, string dataFilePath);
	    
	    /// <summary>
        /// Loads the specified job file from local storage.  The file may be a .txt, .sef, or zip file.
        /// Asynchronous event to indicate the file has loaded is vi the SetEventHandler method can be called
        /// to capture this event.
	    /// </summary>
	    /// <param name="machineName">machine to load jobs on</param>
        /// <param name="dataFilePath">path to File Path on Server</param>
        /// <param name="jobSetupName">name of job setup (can also be DATA_FILE_PATH or NULL...)</param>
	    /// <returns>success or failure to begin loading the data file</returns>
		bool LoadJob(string machineName, string dataFilePath, string jobSetupName);
		
	    /// <summary>
        /// Loads the specified job file from local storage.  The file may be a .txt, .sef, or zip file.
        /// Asynchronous event to indicate the file has loaded is vi the SetEventHandler method can be called
        /// to capture this event.
	    /// </summary>
	    /// <param name="machineName">machine to load jobs on</param>
        /// <param name="dataFilePath">path to File Path on Server</param>
        /// <param name="jobSetupName">name of job setup (can also be DATA_FILE_PATH or NULL.)</param>
		/// <param name="groupName">name to be used for the job group</param>
	    /// <returns>success or failure to begin loading the data file</returns>
        bool LoadJob(string machineName, string dataFilePath, string jobSetupName, string groupName);

	    /// <summary>
        /// Starts the singleloaded job for production.
	    /// </summary>
	    /// <param name="machineName">machine to start jobs on</param>
	    /// <param name="jobID">job id to start (jobs array should not be NULL or EMPTY)</param>
	    /// <param name="runMode">mode to start the job in (product, card or both)</param>
	    /// <param name="remakeRecords">should data files be regenerated?</param>
        /// <param name="startJobCompleteHandler">handler to call on completion</param>
		/// <param name="data">external data needed for callback</param>
		/// <returns>Returns FALSE if already running</returns>
        bool StartJob(string machineName, string jobID, RunMode runMode, bool remakeRecords,
                      Delegates.StartJobCompleteDelegate startJobCompleteHandler, object data);

	    /// <summary>
        /// Retrieves the jobs that are in the indicated machine.
	    /// </summary>
        /// <param name="machineName">name of the machine to retrieve the jobs from</param>
	    /// <returns>jobs associated with the machine</returns>
		IList<IJobStatus> GetJobs(string machineName);

        /// <summary>
        /// Deletes the job from the specified machine.
        /// </summary>
        /// <param name="machineName">name of the machine containing the job to delete</param>
        /// <param name="jobID">job to delete</param>
        /// <returns>SUCCESS if the job was deleted</returns>
        bool DeleteJob(string machineName, string jobID);
        
        #endregion Job APIs
        
        #region Logging APIs

        /// <summary>
        /// Logs the given event to the tracking log on the indicated machine.
        /// </summary>
        /// <param name="machineName">Machine on who's tracking log the event should be logged</param>
        /// <param name="eventType">type of event</param>
        /// <param name="message">text to post for event</param>
        /// <returns>SUCCESS if event was successfully logged</returns>
        bool LogEvent(string machineName, EventType eventType, string message);
        
        /// <summary>
        /// Logs the given event to the tracking log on the indicated machine.
        /// </summary>
        /// <param name="machineName">Machine on who's tracking log the event should be logged</param>
        /// <param name="eventType">type of event</param>
        /// <param name="message">text to post for event</param>
		/// <param name="errorCode">event identifier.  A value of 0 is required if not explicitly setting an error code</param>
        /// <returns>SUCCESS if event was successfully logged</returns>
        bool LogEvent(string machineName, EventType eventType, string message, string errorCode);
        
        #endregion Logging APIs
        
    }

	/// <summary>
	/// The states that are relevant for a machine.  Machines can have more than one.
	/// </summary>
	[Flags]
	public enum MachineState {

        /// <summary>
        /// Machine is on-line
        /// </summary>
        Online = 0x01,

		/// <summary>
		/// Machine has started and is ready to begin processing.
		/// </summary>
		Idle = 0x02,

		/// <summary>
		/// The machine is in the process of starting a product carrier
		/// </summary>
		Starting = 0x04,

		/// <summary>
		/// The machine is running and processing job.
		/// </summary>
		Running = 0x08,

		/// <summary>
		/// The machine is in the process of pausing.  Complete when in Paused state
		/// </summary>
		Pausing = 0x10,

		/// <summary>
		/// The machine is paused.  Resuming or aborting can be done at this point.
		/// </summary>
		Paused = 0x20,

		/// <summary>
		/// The machine is in the process of resuming.
		/// </summary>
		Resuming = 0x40,

		/// <summary>
		/// The machine is in the process of stopping.
		/// </summary>
		Stopping = 0x80,
		
		/// <summary>
		/// The machine is not connected
		/// </summary>
		Disconnected = 0x100,

		/// <summary>
		/// The machine state is unknown.
		/// </summary>
		Unknown = 0x200,

	}
	
	/// <summary>
	/// The mode in which to deliver the production materials to the operator.
	/// </summary>
	public enum RunMode {
	    
	    /// <summary>
	    /// Job should run products only (no carriers delivered to user)
	    /// </summary>
	    ProductsOnly = 0x00,
	    
	    /// <summary>
	    /// Job should run carries only (no products generated for use)
	    /// </summary>
	    CarriersOnly = 0x01,
	    
	    /// <summary>
	    /// Job should run for both products and carriers
	    /// </summary>
	    ProductsAndCarriers = 0x02
	}

	/// <summary>
	/// Interface for product info associated with a machine.
	/// </summary>
	public interface IMachineProductInfo {

        /// <summary>
        /// Product type
        /// </summary>
        string ProductType { get; }

        /// <summary>
        /// Picked Product Count
        /// </summary>
        int Picked { get; }

        /// <summary>
        /// Good Product Count
        /// </summary>
        int Good { get; }

        /// <summary>
        /// Bad Product Count
        /// </summary>
        int Rejects { get; }

        /// <summary>
        /// Reusable Product Count
        /// </summary>
        int ReusableRejects { get; }

    }
	
	/// <summary>
	/// Interface for an external application machine.
	/// </summary>
	public interface IMachineStatus {

        /// <summary>
        /// Machine name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Machine serial number
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// Machine model
        /// </summary>
        string Model { get; }

        /// <summary>
        /// Machine version
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Machine fix level
        /// </summary>
        string FixLevel { get; }

        /// <summary>
        /// Machine execution state
        /// </summary>
        MachineState State { get; }

        /// <summary>
        /// Product information
        /// </summary>
        IList<IMachineProductInfo> ProductionInfo { get; }

        /// <summary>
        /// Module configuration
        /// </summary>
        IList<IModuleConfig> Modules { get; }

        /// <summary>
        /// Smart Card configuration
        /// </summary>
        IList<ISmartCardModuleConfig> SmartCardModules { get; }

        /// <summary>
        /// XML representation of machine status
        /// </summary>
        string AsXml { get; }

    }
	
	/// <summary>
	/// Interface for module configuration data on a module
	/// </summary>
	public interface IModuleConfig : IModule {
	    
        /// <summary>
        /// XML representation of module status
        /// </summary>
        string AsXml { get; }
        
	}
	
	/// <summary>
	/// Interface for module configuration data on a smart card module
	/// </summary>
	public interface ISmartCardModuleConfig : IModuleConfig {
        /// <summary>
        /// Station configuration
        /// </summary>
        IList<ISmartCardStationConfig> Stations { get; }

	}
}

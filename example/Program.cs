/*
 * Drives the job management API from start to finish against an SdkServer with two machines. It
 * registers every handler, initializes, and loads the data file named on the command line onto
 * CX-1. It then runs each loaded job in turn, prints the results, logs events, deletes a job and
 * stops the server. One AutoResetEvent paces the flow and is set by load completion and by a
 * machine returning to Idle.
 */
namespace Calbevex.JobManagement.Example {

	using ExtApp;
	using ExtApp.Job;
	using System;
	using System.Collections.Generic;
	using System.Threading;

	/// <summary>Runs every job of the library on the stand-in SDKServer: dotnet run --project example -- example/jobs.txt</summary>
	internal static class Program {

		static void Main(string[] args) {
			SdkServer server = new SdkServer(new CardMachine("CX-1", "SN1001", "CX500", "5.2", "FP3", new Module("SmartCard", "Station1", "Station2")),
				new CardMachine("CX-2", "SN1002", "CX300", "5.1", "FP1", new Module("Printer")));
			JobManagementContext context = new JobManagementContext(server);
			// Each Set releases one WaitOne. The load handler sets it once per load, and the
			// machine handler sets it once per return to Idle, which ends every run.
			AutoResetEvent done = new AutoResetEvent(false);
			IList<string> loaded = new List<string>();
			// Called on the server's worker threads for every machine state, since no state mask
			// is given.
			context.SetEventHandler((IMachineStatus machine) => {
				Console.WriteLine(machine.Name + ": " + machine.State);
				if ((machine.State & MachineState.Idle) != 0) done.Set();
			});
			context.SetEventHandler((IJobStatus job) => Console.WriteLine(job.Name + ": " + job.State + " " + job.Status));
			context.SetEventHandler((string machineName, String dataFilePath, IList<string> jobIDs, bool wasSuccessful, string errorMessage) => {
				Console.WriteLine("Loaded " + dataFilePath + ": " + (wasSuccessful ? string.Join(", ", jobIDs) : errorMessage));
				if (wasSuccessful) loaded = jobIDs;
				done.Set();
			});
			// Both starting handlers answer OK so each run goes ahead; answering Cancel would end
			// StartJob with a Cancel completion and no run.
			context.SetEventHandler((IList<IJobStatus> jobs, int timeout) => { Console.WriteLine("Production run starting"); return AppStatus.OK; });
			context.SetEventHandler((IJobStatus job, int timeout) => { Console.WriteLine("Job starting: " + job.Name); return AppStatus.OK; });
			context.SetEventHandler(() => Console.WriteLine("Disconnected"));

			foreach (IMachineStatus machine in context.Initialize()) Console.WriteLine(machine.AsXml);
			// True only means the load began on a worker thread; the job IDs arrive later through
			// the load handler, so the wait is needed before they are used.
			if (context.LoadJob("CX-1", args[0])) done.WaitOne();
			else Console.WriteLine("LoadJob: " + context.LastStatus.Message);
			foreach (string jobID in loaded) {
				// The job ID is passed as the data argument and comes back as the callback's last
				// parameter; waiting for Idle keeps the runs one after another.
				context.StartJob("CX-1", jobID, RunMode.ProductsAndCarriers, false, (machineName, id, status, data) => Console.WriteLine("Started: " + status.Status + " " + data), jobID);
				done.WaitOne();
			}
			foreach (IJobStatus job in context.GetJobs("CX-1")) {
				Console.WriteLine(job.Name + ": " + job.GoodProducts + " good, " + job.BadProducts + " bad, carriers " + job.StartProductCarrier + "-" + job.EndProductCarrier + " " + job.LastProductErrorMessage);
			}
			if (loaded.Count > 0) {
				context.LogEvent("CX-1", EventType.Information, "Ran " + loaded.Count + " jobs");
				// Without a code LogEvent logs 0, so the tracking log gets "Information 0: Ran n
				// jobs" and then "Warning 17: Ribbon low".
				context.LogEvent("CX-1", EventType.Warning, "Ribbon low", "17");
				Console.WriteLine("DeleteJob " + loaded[0] + ": " + context.DeleteJob("CX-1", loaded[0]) + "; jobs left: " + context.GetJobs("CX-1").Count);
			}
			Console.WriteLine("Tracking log: " + string.Join("; ", server.Find("CX-1").TrackingLog));
			// Fails at once, with no load handler call, because the file check comes before the
			// load starts.
			Console.WriteLine("LoadJob missing.txt: " + context.LoadJob("CX-1", "missing.txt") + ", " + context.LastStatus.Message);
			// Sets each machine Disconnected, printing its machine event, then raises Stopped,
			// which prints Disconnected.
			server.Stop();
		}
	}
}

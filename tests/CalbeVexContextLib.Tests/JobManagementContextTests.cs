/*
 * Exercises JobManagementContext against an SdkServer with two machines. M1 has a smart card
 * module and an embosser, and M2 has no modules. xUnit builds a new instance for each test, so
 * each test gets a fresh server and a context whose constructor has initialized and loaded
 * cards.txt on M1. The Load and Run helpers block, for up to 10 seconds, until the asynchronous
 * load or run ends.
 */
namespace Calbevex.JobManagement.Tests {

	using ExtApp;
	using ExtApp.Job;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Threading;
	using Xunit;

	public class JobManagementContextTests {

		private readonly SdkServer server = new SdkServer(new CardMachine("M1", "SN1", "CX500", "5.2", "FP3", new Module("SmartCard", "S1", "S2"), new Module("Embosser")),
			new CardMachine("M2", "SN2", "CX300", "5.1", "FP1"));
		private readonly JobManagementContext context;
		private readonly string cards = Path.GetFullPath("cards.txt"), loaded;

		// Initializes the context and loads cards.txt, written beside the tests, on M1
		public JobManagementContextTests() {
			// The blank line is skipped and records group by job ID in order of first appearance.
			// JOB1 gets three records: 4111 complete, 4222 missing its last field, and one with
			// both fields empty. JOB2 gets one record, and the model is the file name, cards.
			File.WriteAllText(cards, "JOB1,4111,ALICE\r\nJOB1,4222,\r\n\r\nJOB2,4333,BOB\r\nJOB1,,\r\n");
			context = new JobManagementContext(server);
			context.Initialize();
			loaded = Load(() => context.LoadJob("M1", cards));
		}

		// Waits for the FileLoadComplete of the load: the job IDs, or the error
		private string Load(Func<bool> load) {
			string result = null;
			ManualResetEventSlim done = new ManualResetEventSlim();
			// Replaces the context's load handler on each call, so only this load's result is
			// captured.
			context.SetEventHandler((string machineName, String dataFilePath, IList<string> jobIDs, bool wasSuccessful, string errorMessage) => {
				result = wasSuccessful ? string.Join(",", jobIDs) : errorMessage;
				done.Set();
			});
			Assert.True(load());
			Assert.True(done.Wait(10000));
			return result;
		}

		// Starts the job on M1 and waits until the machine is Idle again
		private IJobStatus Run(string jobID, RunMode runMode, Delegates.StartJobCompleteDelegate complete = null) {
			ManualResetEventSlim idle = new ManualResetEventSlim();
			// A second context on the same server waits for Idle, so the test context's handlers
			// stay as the test set them; Idle comes after the job is Done.
			new JobManagementContext(server).SetEventHandler((IMachineStatus machine) => idle.Set(), MachineState.Idle);
			Assert.True(context.StartJob("M1", jobID, runMode, false, complete, 42));
			Assert.True(idle.Wait(10000));
			// Jobs keep their load order on M1, JOB1 then JOB2.
			return context.GetJobs("M1")[jobID == "JOB1" ? 0 : 1];
		}

		[Fact]
		public void Initialize_OpensTheSessionAndCallsBeforeItFail() {
			JobManagementContext fresh = new JobManagementContext(server);
			Assert.False(fresh.LoadJob("M1", cards));
			Assert.Empty(fresh.GetMachines());
			Assert.Contains("Initialize", fresh.LastStatus.Message);
			Assert.Equal(2, fresh.Initialize().Count);
			Assert.True(fresh.IsInitialized && fresh.LastStatus.Status == AppStatus.OK);
		}

		[Fact]
		public void GetMachines_TellsStatusModulesStationsCountsAndXml() {
			Run("JOB1", RunMode.ProductsOnly);
			IMachineStatus machine = context.GetMachines()[0];
			Assert.Equal(MachineState.Online | MachineState.Idle, machine.State);
			Assert.Equal(2, machine.Modules.Count);
			Assert.Equal("S2", Assert.Single(machine.SmartCardModules).Stations[1].Name);
			IMachineProductInfo counts = Assert.Single(machine.ProductionInfo);
			// Tracing JOB1: 4111 is good; the 4222 record's empty last field makes a reject; the
			// record with only its ID filled is a reject whose last non-empty field is the ID, so
			// it is also reusable. That gives 3 picked, 1 good, 2 rejects and 1 reusable.
			Assert.Equal(new[] { 3, 1, 2, 1 }, new[] { counts.Picked, counts.Good, counts.Rejects, counts.ReusableRejects });
			Assert.Contains("<Product Type=\"cards\" Picked=\"3\"", machine.AsXml);
			Assert.Contains("<Station Name=\"S2\" />", machine.AsXml);
		}

		[Fact]
		public void StateChangedHandlers_CallForAllOrForTheStatesGiven() {
			List<string> all = new List<string>(), filtered = new List<string>();
			context.SetEventHandler((IMachineStatus machine) => all.Add(machine.State.ToString()));
			context.SetEventHandler((IJobStatus job) => all.Add(job.State.ToString()));
			JobManagementContext other = new JobManagementContext(server);
			other.SetEventHandler((IMachineStatus machine) => filtered.Add(machine.State.ToString()), MachineState.Running);
			other.SetEventHandler((IJobStatus job) => filtered.Add(job.State.ToString()), JobState.Done);
			Load(() => context.LoadJob("M2", cards));
			Run("JOB2", RunMode.ProductsOnly);
			// Two Online events come from loading JOB1 and JOB2 on M2. Running JOB2 on M1 then
			// gives Online, Running for the machine, Running before and after its one record,
			// Done, and Online, Idle.
			Assert.Equal("Online|Online|Online, Running|Running|Running|Done|Online, Idle", string.Join("|", all));
			// The other context's masks pass only the machine's Running status and the job's Done
			// state.
			Assert.Equal("Online, Running|Done", string.Join("|", filtered));
		}

		[Fact]
		public void LoadJobAndGetJobs_LoadTheJobsOfTheFileWithTheirSetup() {
			Assert.Equal("JOB1,JOB2", loaded);
			Load(() => context.LoadJob("M2", cards, "SETUP"));
			// DATA_FILE_PATH takes the model from the file name, so M2 holds JOB1 and JOB2 as
			// SETUP, then both again as cards.
			Load(() => context.LoadJob("M2", cards, "DATA_FILE_PATH", "GROUP"));
			IJobStatus job = context.GetJobs("M1")[1];
			Assert.Equal(new object[] { "JOB2", JobState.Online, "cards", 1 }, new object[] { job.Name, job.State, job.Model, job.TotalProducts });
			IList<IJobStatus> jobs = context.GetJobs("M2");
			Assert.Equal("SETUP SETUP cards", jobs[0].Model + " " + jobs[1].Model + " " + jobs[2].Model);
			File.WriteAllText("empty.txt", "\n");
			// A file of blank lines has no records, so the load fails with a message naming the
			// file.
			Assert.Contains("empty.txt", Load(() => context.LoadJob("M1", "empty.txt")));
		}

		[Fact]
		public void StartJob_RunsTheJobToDoneAndCompletesWithTheData() {
			string calls = "";
			context.SetEventHandler((IList<IJobStatus> jobs, int timeout) => { calls += jobs.Count + jobs[0].Name + timeout; return AppStatus.OK; });
			context.SetEventHandler((IJobStatus job, int timeout) => { calls += " " + job.Name; return AppStatus.OK; });
			IJobStatus job = Run("JOB1", RunMode.ProductsAndCarriers, (machineName, jobID, status, data) => calls += " " + machineName + jobID + status.Status + data);
			// "1JOB130000" comes from the production run handler's list count, job name and
			// timeout; then come the job starting handler and the completion with M1, JOB1, OK and
			// data 42. The state is Done because Run waits for Idle.
			Assert.Equal("1JOB130000 JOB1 M1JOB1OK42 Done", calls + " " + job.State);
			// ProductsAndCarriers on a fresh machine gives carriers 1 to 3 for three records, with
			// the last one added being 3; products are 1 good and 2 bad as traced above.
			Assert.Equal(new[] { 1, 2, 1, 3, 3 }, new[] { job.GoodProducts, job.BadProducts, job.StartProductCarrier, job.EndProductCarrier, job.LastProductCarrierAdded });
		}

		[Fact]
		public void StartJob_CancelFromEitherStartingHandlerStopsIt() {
			string completed = "";
			Delegates.StartJobCompleteDelegate complete = (machineName, jobID, status, data) => completed += status.Status + " ";
			context.SetEventHandler((IList<IJobStatus> jobs, int timeout) => AppStatus.Cancel);
			Assert.True(context.StartJob("M1", "JOB1", RunMode.ProductsOnly, false, complete, null));
			context.SetEventHandler((IList<IJobStatus> jobs, int timeout) => AppStatus.OK);
			context.SetEventHandler((IJobStatus job, int timeout) => AppStatus.Cancel);
			Assert.True(context.StartJob("M1", "JOB1", RunMode.ProductsOnly, false, complete, null));
			// Both cancels complete with Cancel and leave JOB1 Online because it never ran.
			Assert.Equal("Cancel Cancel Online", completed + context.GetJobs("M1")[0].State);
		}

		[Fact]
		public void StartJobAndDeleteJob_RefuseARunningJob() {
			List<string> refusals = new List<string>();
			context.SetEventHandler((IJobStatus job) => {
				refusals.Add(context.StartJob("M1", job.Name, RunMode.ProductsOnly, false, null, null) + context.LastStatus.Message);
				refusals.Add(context.DeleteJob("M1", job.Name) + context.LastStatus.Message);
			}, JobState.Running);
			Run("JOB2", RunMode.ProductsOnly);
			// JOB2's one record gives two Running events, before and after the record, each adding
			// two refusals.
			Assert.Equal(4, refusals.Count);
			Assert.All(refusals, refusal => Assert.Equal("FalseJob JOB2 is already running on machine M1", refusal));
		}

		[Fact]
		public void DeleteJob_RemovesTheJob() {
			Assert.True(context.DeleteJob("M1", "JOB1"));
			Assert.Equal("JOB2", Assert.Single(context.GetJobs("M1")).Name);
			// The job is gone, so the second delete fails as an unknown job.
			Assert.False(context.DeleteJob("M1", "JOB1"));
		}

		[Fact]
		public void LogEvent_AppendsToTheTrackingLog() {
			Assert.True(context.LogEvent("M1", EventType.Warning, "ribbon low"));
			Assert.True(context.LogEvent("M1", EventType.Error, "card jam", "17"));
			// LogEvent without a code logs 0.
			Assert.Equal(new[] { "Warning 0: ribbon low", "Error 17: card jam" }, server.Find("M1").TrackingLog);
		}

		[Fact]
		public void ServerStop_DisconnectsTheMachinesThenCallsDisconnected() {
			List<string> events = new List<string>();
			context.SetEventHandler((IMachineStatus machine) => events.Add(machine.Name + " " + machine.State));
			context.SetEventHandler(() => events.Add("Disconnected"));
			server.Stop();
			// Machines are disconnected in list order before Stopped is raised.
			Assert.Equal(new[] { "M1 Disconnected", "M2 Disconnected", "Disconnected" }, events);
			Assert.False(context.IsInitialized);
		}

		[Fact]
		public void LastStatus_TellsWhyACallFailed() {
			// Each call fails at a different check: unknown machine, missing file, then unknown
			// job.
			Assert.False(context.LoadJob("M9", cards));
			Assert.Equal("Unknown machine: M9", context.LastStatus.Message);
			Assert.False(context.LoadJob("M1", "gone.txt"));
			Assert.Equal("Data file not found: gone.txt", context.LastStatus.Message);
			Assert.False(context.StartJob("M1", "JOB9", RunMode.ProductsOnly, false, null, null));
			Assert.Equal("Unknown job JOB9 on machine M1", context.LastStatus.Message);
		}
	}
}

/*
 * Wraps a server machine, its product counters and its modules in the API's status interfaces.
 * Identity, counters and modules are read from the machine on each access, but State is fixed when
 * the MachineStatus is built. AsXml puts all of these into one Machine element.
 */
namespace Calbevex.JobManagement {

	using ExtApp;
	using ExtApp.Machine;
	using System.Collections.Generic;
	using System.Xml.Linq;

	// Status of a machine of the SDKServer, with its state when the status was taken
	internal class MachineStatus : IMachineStatus {

		private readonly CardMachine machine;

		public MachineStatus(CardMachine machine) {
			this.machine = machine;
			// A snapshot: later status changes on the machine leave State as it is.
			State = (MachineState)machine.Status;
		}

		public string Name { get { return machine.Name; } }
		public string SerialNumber { get { return machine.SerialNumber; } }
		public string Model { get { return machine.Model; } }
		public string Version { get { return machine.Version; } }
		public string FixLevel { get { return machine.FixLevel; } }
		public MachineState State { get; private set; }

		public IList<IMachineProductInfo> ProductionInfo {
			get {
				List<IMachineProductInfo> productionInfo = new List<IMachineProductInfo>();
				// Locks the dictionary because the server adds counters under the same lock from
				// its run thread; each MachineProductInfo still reads its counter live.
				lock (machine.Counters) foreach (ProductCounter counter in machine.Counters.Values) productionInfo.Add(new MachineProductInfo(counter));
				return productionInfo;
			}
		}

		public IList<IModuleConfig> Modules {
			get {
				List<IModuleConfig> modules = new List<IModuleConfig>();
				foreach (Module module in machine.Modules) modules.Add(new ModuleConfig(module));
				return modules;
			}
		}

		public IList<ISmartCardModuleConfig> SmartCardModules {
			get {
				List<ISmartCardModuleConfig> modules = new List<ISmartCardModuleConfig>();
				foreach (Module module in machine.Modules) {
					// Only modules with at least one station count as smart card modules; in the
					// tests SmartCard, with two stations, passes and Embosser does not.
					if (module.Stations.Count > 0) modules.Add(new ModuleConfig(module));
				}
				return modules;
			}
		}

		public string AsXml {
			get {
				XElement xml = new XElement("Machine", new XAttribute("Name", Name), new XAttribute("SerialNumber", SerialNumber),
					new XAttribute("Model", Model), new XAttribute("Version", Version), new XAttribute("FixLevel", FixLevel), new XAttribute("State", State));
				foreach (IMachineProductInfo info in ProductionInfo) {
					xml.Add(new XElement("Product", new XAttribute("Type", info.ProductType), new XAttribute("Picked", info.Picked),
						new XAttribute("Good", info.Good), new XAttribute("Rejects", info.Rejects), new XAttribute("ReusableRejects", info.ReusableRejects)));
				}
				// Each module's XML string is parsed back into an element so it nests as a child
				// rather than as escaped text.
				foreach (IModuleConfig module in Modules) xml.Add(XElement.Parse(module.AsXml));
				return xml.ToString();
			}
		}
	}

	// Production counts of a machine for one product type
	internal class MachineProductInfo : IMachineProductInfo {

		private readonly ProductCounter counter;

		public MachineProductInfo(ProductCounter counter) {
			this.counter = counter;
		}

		public string ProductType { get { return counter.ProductType; } }
		public int Picked { get { return counter.Picked; } }
		public int Good { get { return counter.Good; } }
		public int Rejects { get { return counter.Rejects; } }
		public int ReusableRejects { get { return counter.ReusableRejects; } }
	}

	// Configuration of a machine's module; a smart card module has stations
	internal class ModuleConfig : ISmartCardModuleConfig {

		private readonly Module module;

		public ModuleConfig(Module module) {
			this.module = module;
		}

		public string Name { get { return module.Name; } }
		/// <summary>
		/// The module's own list, in the order the names were given to the Module constructor.
		/// </summary>
		public IList<ISmartCardStationConfig> Stations { get { return module.Stations; } }

		public string AsXml {
			get {
				XElement xml = new XElement("Module", new XAttribute("Name", Name));
				// A module without stations gives an empty Module element.
				foreach (ISmartCardStationConfig station in Stations) xml.Add(new XElement("Station", new XAttribute("Name", station.Name)));
				return xml.ToString();
			}
		}
	}
}

/*
 * Sets up the simulator at startup. It fetches the interceptor, threat and scenario collections
 * from the application resources and fills the first two with random entries. It then builds the
 * Safety, Control and Tracking subsystems around those same collections and one shared log
 * builder, and shows the main window. The scenario-file steps are nested, so each one is skipped
 * when the step before it returns false.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;



namespace MDSharp
{
	/// <summary>
	/// Interaction logic for MDSharpApp.xaml
	/// </summary>
	public partial class MDSharpApp : System.Windows.Application
	{
		
		// Simulation Component
		public StringBuilder log;
		
		public SafetySystem safety;
		public ControlSystem control;
		public TrackingSystem tracking;
		
		private InterceptorCollection interceptors;
		private ThreatCollection threats;
		private ScenarioCollection scenarios;
		
		public MainWindow mainWindow;
		
		void AppStartup(Object sender, StartupEventArgs args) {
			
			// The resource casts throw if a key is missing or holds another type. Initialization
			// fills these collections, so it must run after them.
			this.interceptors = (InterceptorCollection) FindResource("interceptors");
			this.threats = (ThreatCollection) FindResource("threats");
			this.scenarios = (ScenarioCollection) FindResource("scenarios");
			
			Initialization();
			
			// The log must exist before the subsystems are built, because their constructors
			// already call Log, which locks it.
			log = new StringBuilder();
			
			this.safety = new SafetySystem(interceptors,
			                               threats,
			                               log);
			
			this.control = new ControlSystem(interceptors,
			                                 threats,
			                                 log);
			
			this.tracking = new TrackingSystem(interceptors,
			                                   threats,
			                                   log);
			
			// The window gets the same object references, so the subsystems, the window and the
			// log view all see one set of data.
			this.mainWindow = new MainWindow(this.safety,
			                                 this.control,
			                                 this.tracking,
			                                 this.log,
			                                 this.interceptors,
			                                 this.threats,
			                                 this.scenarios);
			
			// Create local scenario directory
			if (mainWindow.createScenarioDirectory()) {
				
				// Create select scenario file
				if (mainWindow.createScenarioFile("currentScenario")) {
					
					// populate scenario text file with all missiles
					mainWindow.populateScenarioFile("currentScenario");
					
					// read scenario files and print to console
					mainWindow.printScenarioFile("currentScenario");
				}
			}
			
			// populateScenarios runs whether or not the scenario-file steps succeeded.
			mainWindow.populateScenarios();
			
			mainWindow.Show();
		}
		
		/// <summary>
		/// Replacing a collection here only changes this field; the subsystems and the window keep
		/// the instances they were given at startup.
		/// </summary>
		public InterceptorCollection Interceptors
		{
			get {
				return this.interceptors;
			}
			
			set {
				this.interceptors = value;
			}
		}
		
		public ThreatCollection Threats
		{
			get {
				return this.threats;
			}
			
			set {
				this.threats = value;
			}
		}
		
		public ScenarioCollection Scenarios
		{
			get {
				return this.scenarios;
			}
			
			set {
				this.scenarios = value;
			}
		}
		
		// Arbitrarily generate initial simulation members
		private void Initialization() {
		
			// rand.Next(6) yields 0 to 5, so each of the seven interceptors is type A with chance
			// 3/6, B with 2/6 and C with 1/6.
			Random rand = new Random();
			
			// Add missiles
			InterceptorData missileData;
			
			for (int index = 0; index < 7; index++)
			{
				// Alter creation based on type
				switch(rand.Next(6)) {
					
					case 0:
					case 1:
					case 2:
						missileData = new InterceptorData('A');
						
						Interceptors.Add(missileData.Name, missileData);
						
						break;
						
					case 3:
					case 4:
						missileData = new InterceptorData('B');
						
						Interceptors.Add(missileData.Name, missileData);
						
						break;
						
					case 5:
						missileData = new InterceptorData('C');
						
						Interceptors.Add(missileData.Name, missileData);
						
						break;
				}
			}
			
			// Add Threats
			ThreatData data;
			
			// Five threats: X with chance 3/6, Z with 2/6, Y with 1/6. ThreatData names take a
			// static counter, so these keys never repeat within a run.
			for (int index = 0; index < 5; index++)
			{
				switch (rand.Next(6))
				{
					case 0:
					case 1:
					case 2:
						
						data = new ThreatData('X');
						
						this.threats.Add(data.Name, data);
						
						break;
						
					case 3:
					case 4:
						
						data = new ThreatData('Z');
						
						this.threats.Add(data.Name, data);
						
						break;
						
					case 5:
						data = new ThreatData('Y');
						
						this.threats.Add(data.Name, data);
						
						break;
				}
			}
		}
	}
}

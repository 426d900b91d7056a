/*
 * Runs a desktop window that lets the user build a set of interceptors and threats, start and stop
 * the injected safety, control and tracking systems, and save or load that set as a JSON scenario
 * under a relative "Scenarios" folder. The interceptor, threat and scenario collections come in
 * through the constructor and are shared with the rest of the program, so every edit here changes
 * what those systems see. Editing buttons are enabled only while the systems are stopped, and the
 * started flag decides whether a restart must stop them first. New entries go through the control
 * system, while customizing, loading and random scenarios edit the collections directly. Loading
 * from a "Random" entry builds a fresh random set instead of reading a file.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MDSharp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One shared generator for all random picks, so repeated clicks draw from a single
        /// sequence rather than each creating a new generator.
        /// </summary>
        private static readonly Random rnd = new Random();

        /// <summary>
        /// Child windows are kept in fields so a second click can tell whether one is already open,
        /// through the IsLoaded checks below.
        /// </summary>
        private SimLogWindow simlog;
        private AddInterceptorWindow addInterceptorWindow;
        private AddThreatWindow addThreatWindow;
        private SaveScenarioWindow saveScenarioWindow;

        private StringBuilder log;
        private SafetySystem safety;
        private ControlSystem control;
        private TrackingSystem tracking;
        /// <summary>
        /// True between a start and a stop; restart uses it to avoid stopping systems that are not
        /// running, and it drives which buttons are enabled.
        /// </summary>
        private bool started;
        protected InterceptorCollection interceptors;
        protected ThreatCollection threats;
        protected ScenarioCollection scenarios;
        private IInputElement focusedControl;
        public MainWindow(SafetySystem safety, ControlSystem control, TrackingSystem tracking, StringBuilder log,
                          InterceptorCollection interceptors, ThreatCollection threats, ScenarioCollection scenarios)
        {
            InitializeComponent();
            this.safety = safety;
            this.control = control;
            this.tracking = tracking;
            this.log = log;
            this.interceptors = interceptors;
            this.threats = threats;
            this.scenarios = scenarios;
            // The window opens stopped, though the edit buttons keep whatever state the XAML gives
            // them until changeButtonStatuses first runs.
            started = false;
        }

        // Opens the sim log window
        private void OpenSimLogWindow(object sender, RoutedEventArgs e)
        {
            // A new log window is made only when none exists or the last one has closed, so
            // repeated clicks never stack copies.
            if (simlog == null || !simlog.IsLoaded)
            {
                simlog = new SimLogWindow(log);
                simlog.Show();
            }
        }

        // Starts the safety, control and tracking systems
        private void startButton_Click(object sender, RoutedEventArgs e)
        {
            // The three systems are started in this order and the flag is set only after all three
            // calls return; if one throws, the buttons stay editable.
            safety.Start();
            control.Start();
            tracking.Start();
            started = true;
            changeButtonStatuses(started);
        }

        //Changes the statuses of the buttons according to the state given
        private void changeButtonStatuses(bool state)
        {
            //Interceptor buttons
            addInterceptorButton.IsEnabled = !state;
            // Passing true (running) disables all nine edit buttons and false enables them, so
            // lists cannot change while the systems run.
            removeInterceptorButton.IsEnabled = !state;
            customizeInterceptorButton.IsEnabled = !state;

            //Threat buttons
            addThreatButton.IsEnabled = !state;
            removeThreatButton.IsEnabled = !state;
            customizeThreatButton.IsEnabled = !state;

            //Scenario buttons
            saveScenarioButton.IsEnabled = !state;
            loadScenarioButton.IsEnabled = !state;
            deleteScenarioButton.IsEnabled = !state;
        }

        // Stops all systems, reloads the current scenario and allows the user to edit the lists
        private void restartButton_Click(object sender, RoutedEventArgs e)
        {
            // Stops only if running, then reloads the file named "currentScenario.json" from the
            // Scenarios folder, so the lists return to that saved state whether or not a run took
            // place.
            if (started)
            {
                safety.Stop();
                control.Stop();
                tracking.Stop();
                started = false;
            }
            loadScenario("currentScenario.json");
            changeButtonStatuses(started);

        }

        // Stops all systems but keeps the lists the same
        private void stopButton_Click(object sender, RoutedEventArgs e)
        {
            // Unlike restart, this stops all three systems without checking the flag and leaves
            // the collections as they are.
            safety.Stop();
            control.Stop();
            tracking.Stop();
            started = false;

            //Allow the user to edit stuffs
            changeButtonStatuses(started);
        }


        // OPTIONS BUTTONS

        // Add/Remove Interceptor Buttons
        private void addInterceptorButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog's status is read as soon as showAddWindow returns; "save" builds an
            // interceptor from the entered type and position, "Random" adds a random one, and any
            // other status adds nothing.
            if (addInterceptorWindow == null || !addInterceptorWindow.IsLoaded)
            {
                addInterceptorWindow = new AddInterceptorWindow();
                addInterceptorWindow.showAddWindow("add");
                if (addInterceptorWindow.status.Equals("save"))
                {
                    // Only the first character of the chosen type string is passed to the data
                    // constructor as the type letter.
                    InterceptorData add = new InterceptorData(addInterceptorWindow.missileType[0], addInterceptorWindow.x,
                                                              addInterceptorWindow.y, addInterceptorWindow.z);
                    control.AddInterceptor(add.Name, add);
                }
                else if (addInterceptorWindow.status.Equals("Random"))
                {
                    addRandomInterceptor();
                }
            }
        }
        private void removeInterceptorButton_Click(object sender, RoutedEventArgs e)
        {
            // The list item's text is used as the name key for removal, so this relies on each
            // entry displaying its interceptor name; nothing happens with no selection.
            if (interceptorSafetyList.SelectedItem != null)
            {
                Console.WriteLine("selectedItem: " + interceptorSafetyList.SelectedItem.ToString());
                control.RemoveInterceptor(interceptorSafetyList.SelectedItem.ToString());
            }
        }

        // Add/Remove Threat Buttons
        private void addThreatButton_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the interceptor dialog, but a saved threat also takes the three
            // velocity components entered.
            if (addThreatWindow == null || !addThreatWindow.IsLoaded)
            {
                addThreatWindow = new AddThreatWindow();
                addThreatWindow.showAddWindow("add");
                if (addThreatWindow.status.Equals("save"))
                {
                    ThreatData add = new ThreatData(addThreatWindow.missileType[0], addThreatWindow.x,
                                                    addThreatWindow.y, addThreatWindow.z, addThreatWindow.xVel, addThreatWindow.yVel, addThreatWindow.zVel);
                    control.AddThreat(add.Name, add);
                }
                else if (addThreatWindow.status.Equals("Random"))
                {
                    addRandomThreat();
                }
            }
        }
        private void removeThreatButton_Click(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine(FocusManager.GetFocusedElement(this));
            // As with interceptors, the selected item's text is the key passed to the control
            // system for removal.
            if (threatTrackList.SelectedItem != null)
            {
                Console.WriteLine("selectedItem: " + threatTrackList.SelectedItem.ToString());
                control.RemoveThreat(threatTrackList.SelectedItem.ToString());
            }
        }

        // Customize Interceptor Button
        private void customizeInterceptorButton_Click(object sender, RoutedEventArgs e)
        {
            // Customizing needs a selection; without one the click is ignored.
            if (interceptorSafetyList.SelectedItem == null)
                return;
            if (addInterceptorWindow == null || !addInterceptorWindow.IsLoaded)
            {
                addInterceptorWindow = new AddInterceptorWindow();
                // The dialog is seeded with the entry's current type letter, taken as the first
                // character of the list text, and its current position.
                addInterceptorWindow.missileType = interceptorSafetyList.SelectedItem.ToString().Substring(0, 1);
                InterceptorData data = control.getInterceptor(interceptorSafetyList.SelectedItem.ToString());
                triplet pos = data.Position;
                addInterceptorWindow.x = pos.x;
                addInterceptorWindow.y = pos.y;
                addInterceptorWindow.z = pos.z;
                addInterceptorWindow.showAddWindow("customize");
                if (addInterceptorWindow.status.Equals("save"))
                {
                    // The old entry is removed and a new one added under a name keeping everything
                    // after the first character; choosing type "B" for "A3" yields "B3". This
                    // edits the collection directly instead of going through the control system.
                    interceptors.Remove(data.Name);
                    String newName = addInterceptorWindow.missileType + data.Name.Substring(1);
                    interceptors.Add(newName, new InterceptorData(newName, addInterceptorWindow.x, addInterceptorWindow.y, addInterceptorWindow.z));
                }
                else if (addInterceptorWindow.status.Equals("Random"))
                {
                    // Random replaces the selected entry: it is removed, then a random interceptor
                    // is added through the control system.
                    interceptors.Remove(data.Name);
                    addRandomInterceptor();
                }
            }
        }

        // Customize Threat Button
        private void customizeThreatButton_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the interceptor customize flow, also seeding and rebuilding the velocity.
            if (threatTrackList.SelectedItem == null)
                return;
            if (addThreatWindow == null || !addThreatWindow.IsLoaded)
            {
                addThreatWindow = new AddThreatWindow();
                addThreatWindow.missileType = threatTrackList.SelectedItem.ToString().Substring(0, 1);
                ThreatData data = control.getThreat(threatTrackList.SelectedItem.ToString());
                triplet pos = data.Position;
                triplet vel = data.Velocity;
                addThreatWindow.x = pos.x;
                addThreatWindow.y = pos.y;
                addThreatWindow.z = pos.z;
                addThreatWindow.xVel = vel.x;
                addThreatWindow.yVel = vel.y;
                addThreatWindow.zVel = vel.z;
                addThreatWindow.showAddWindow("customize");
                if (addThreatWindow.status.Equals("save"))
                {
                    threats.Remove(data.Name);
                    // Renaming works as for interceptors: the new type letter plus the old name
                    // without its first character.
                    String newName = addThreatWindow.missileType +  data.Name.Substring(1);
                    threats.Add(newName, new ThreatData(newName, addThreatWindow.x, addThreatWindow.y, addThreatWindow.z, 
                                                            addThreatWindow.xVel, addThreatWindow.yVel, addThreatWindow.zVel));
                }
                else if (addThreatWindow.status.Equals("Random"))
                {
                    threats.Remove(data.Name);
                    addRandomThreat();
                }
            }
        }

        //Scenario options

        //Save Scenario
        private void saveScenarioButton_Click(object sender, RoutedEventArgs e)
        {
            // The scenario name is the first line of the dialog's text box with ".json" appended;
            // the file is created first, then filled by populateScenarioFile.
            if (saveScenarioWindow == null || !saveScenarioWindow.IsLoaded)
            {
                saveScenarioWindow = new SaveScenarioWindow();
                saveScenarioWindow.showSaveWindow();
                if (saveScenarioWindow.status.Equals("save"))
                {
                    createScenarioFile(saveScenarioWindow.scenarioNameTextBox.GetLineText(0));
                    populateScenarioFile(saveScenarioWindow.scenarioNameTextBox.GetLineText(0));
                }
            }
        }

        //Load Scenario
        private void loadScenarioButton_Click(object sender, RoutedEventArgs e)
        {
            // The marker string "selectedItem" tells loadScenario to take the file name from the
            // scenario list instead of the restart file.
            loadScenario("selectedItem");
        }

        /// <summary>
        /// Resolves a file name, then replaces both collections with the entries read from that
        /// JSON file in the Scenarios folder.
        /// </summary>
        private void loadScenario(String whatToLoad)
        {
            String path = "Scenarios";
            String fileName;
            if (whatToLoad == "selectedItem")
            {
                if (scenarioList.SelectedItem != null)
                {
                    // Scenario list items are key/value pairs whose key is the file name; with
                    // nothing selected the load is abandoned.
                    fileName = ((KeyValuePair<string, string>)scenarioList.SelectedItem).Key;
                }
                else
                    return;
            }
            else
            {
                Console.WriteLine("yes");
                fileName = "currentScenario.json";
            }

            // The "Random" entry has no file behind it; it builds a new random scenario and skips
            // file reading entirely.
            if (fileName == "Random")
            {
                newRandomScenario();
                return;
            }
            String filePath = System.IO.Path.Combine(path, fileName);


            // Any failure, such as a missing file, bad JSON or a missing field, is caught and
            // written to the console; since each collection is cleared before its entries are
            // read, a failure partway can leave the lists partly loaded.
            try
            {
                // Open the text file using a stream reader.
                using (StreamReader sr = new StreamReader(filePath))
                {
                    // The file must be an object with "interceptors" and "threats" arrays; each
                    // entry needs an "ID" and a "Position" with x, y and z, and threats also a
                    // "Velocity" with x, y and z.
                    dynamic scenario = JsonConvert.DeserializeObject(sr.ReadToEnd());
                    JArray jarray = (JArray)(scenario["interceptors"]);
                    // The keys are copied to an array first so removing entries does not alter the
                    // sequence being looped over.
                    foreach (string key in interceptors.Keys.ToArray())
                        interceptors.Remove(key);
                    for (int i = 0; i < jarray.Count; i++)
                    {
                        JObject entry = (JObject)jarray[i];
                        // The ID is used both as the collection key and as the entry's name, so
                        // the saved name is kept as is.
                        interceptors.Add(entry["ID"].ToString(), new InterceptorData(entry["ID"].ToString(), (double)entry["Position"]["x"],
                                                                              (double)entry["Position"]["y"], (double)entry["Position"]["z"]));
                    }

                    jarray = (JArray)(scenario["threats"]);
                    foreach (string key in threats.Keys.ToArray())
                        threats.Remove(key);
                    for (int i = 0; i < jarray.Count; i++)
                    {
                        JObject entry = (JObject)jarray[i];
                        threats.Add(entry["ID"].ToString(), new ThreatData(entry["ID"].ToString(), (double)entry["Position"]["x"],
                                                                        (double)entry["Position"]["y"], (double)entry["Position"]["z"],
                                                                        (double)entry["Velocity"]["x"], (double)entry["Velocity"]["y"], (double)entry["Velocity"]["z"]));
                    }
                    sr.Close();
                }
            }
            catch (Exception f)
            {
                Console.WriteLine("The file could not be read: {0}", f.Message);
            }

        }

        //Delete Scenario
        private void deleteScenarioButton_Click(object sender, RoutedEventArgs e)
        {
            if (scenarioList.SelectedItem != null)
            {
                String item = ((KeyValuePair<string, string>)scenarioList.SelectedItem).Key;
                if (!item.Equals("Random"))
                {
                    // The "Random" entry is protected because it has no file; any other selection
                    // deletes its file and then drops it from the list.
                    File.Delete("Scenarios\\" + item);
                    scenarios.Remove(item);
                }
            }

        }



        //Static information
        public bool createScenarioDirectory()
        {
            // Specify the directory you want to manipulate.
            String path = "Scenarios";
            // Returns true when the folder already exists or was created, and false only if an
            // exception is thrown.
            try
            {
                // Determine whether the directory exists.
                if (Directory.Exists(path))
                {
                    Console.WriteLine("The Scenarios directory already exists -- REMOVE LATER");
                    return true;
                }
                else
                {
                    // Try to create the directory.
                    Directory.CreateDirectory(path);
                    Console.WriteLine("The Scenario directory was created successfully at {0}.", Directory.GetCreationTime(path));
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("The process failed: {0}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Creates an empty file only when none exists; an existing file is left untouched and the
        /// method reports success in both cases.
        /// </summary>
        public bool createScenarioFile(String scenarioName)
        {
            String path = "Scenarios";
            String fileName = scenarioName + ".json";
            String filePath = System.IO.Path.Combine(path, fileName);
            Console.WriteLine("Path to scenario file: {0}\n", filePath);
            if (!File.Exists(filePath))
            {
                using (File.Create(filePath)) { }
                return true;
            }
            else
            {
                Console.WriteLine("File \"{0}\" already exists.", fileName);
                return true;
            }
        }

        /// <summary>
        /// Writes the JSON by hand, overwriting the file: a Name field, then the interceptor array,
        /// then the threat array, each entry's lines coming from getScenarioText.
        /// </summary>
        public void populateScenarioFile(String scenarioName)
        {
            String path = "Scenarios";
            String fileName = scenarioName + ".json";
            String filePath = System.IO.Path.Combine(path, fileName);

            int count = interceptors.Count();
            int counter = 0;
            // Write the text directly to a file.
            using (StreamWriter outputFile = new StreamWriter(filePath))
            {
                outputFile.WriteLine("{\n");
                outputFile.WriteLine("\t\"Name\": \"" + scenarioName + "\",");
                outputFile.WriteLine("\t\t\"interceptors\" : [");
                foreach (var i in interceptors)
                {
                    foreach (String a in i.Value.getScenarioText())
                        outputFile.WriteLine(a);
                    // A comma follows every entry but the last; with three interceptors the
                    // counter reaches 1, 2 and 3, so commas follow only the first two.
                    if (++counter != count)
                        outputFile.Write(",");
                }
                outputFile.WriteLine("\t\t],");

                // The count and counter are reset so the same comma rule applies to the threat
                // array.
                count = threats.Count();
                counter = 0;
                outputFile.WriteLine("\t\t\"threats\" : [");
                foreach (var i in threats)
                {
                    foreach (String a in i.Value.getScenarioText())
                        outputFile.WriteLine(a);
                    if (++counter != count)
                        outputFile.Write(",");
                }
                outputFile.WriteLine("\t\t]");

                outputFile.WriteLine("}");
                // The saved file is added to the scenario list keyed by its file name, matching
                // how loadScenario reads the key back.
                scenarios.Add(fileName, fileName);
            }
        }

        public void printScenarioFile(String scenarioName)
        {
            String path = "Scenarios";
            String fileName = scenarioName + ".json";
            String filePath = System.IO.Path.Combine(path, fileName);

            // Echoes the scenario file to the console line by line; a read failure is logged
            // instead of thrown.
            try
            {
                // Open the text file using a stream reader.
                using (StreamReader sr = new StreamReader(filePath))
                {
                    // Read the stream line by line and write each line to the console.
                    String line;
                    while ((line = sr.ReadLine()) != null)
                        Console.WriteLine(line);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("The file could not be read: {0}", e.Message);
            }
        }

        public void populateScenarios()
        {
            // Lists the file name of each .json file in the Scenarios folder, without its folder
            // path, as both key and value, then adds the "Random" entry last.
            foreach (String i in Directory.GetFiles("Scenarios", "*.json").Select(System.IO.Path.GetFileName).ToList())
            {
                scenarios.Add(i, i);
            }
            scenarios.Add("Random", "Random");
        }

        private void addRandomInterceptor()
        {
            InterceptorData data;
            // rnd.Next(6) returns 0 to 5, so type A is picked with odds 3 in 6, B with 2 in 6 and
            // C with 1 in 6.
            switch (rnd.Next(6))
            {
                case 0:
                case 1:
                case 2:
                    data = new InterceptorData('A');
                    control.AddInterceptor(data.Name, data);
                    break;
                case 3:
                case 4:
                    data = new InterceptorData('B');
                    control.AddInterceptor(data.Name, data);
                    break;
                case 5:
                    data = new InterceptorData('C');
                    control.AddInterceptor(data.Name, data);
                    break;
            }
        }

        private void addRandomThreat()
        {
            ThreatData data;
            // Same weighting for threats: X with odds 3 in 6, Z with 2 in 6 and Y with 1 in 6.
            switch (rnd.Next(6))
            {
                case 0:
                case 1:
                case 2:
                    data = new ThreatData('X');
                    control.AddThreat(data.Name, data);
                    break;
                case 3:
                case 4:
                    data = new ThreatData('Z');
                    control.AddThreat(data.Name, data);
                    break;
                case 5:
                    data = new ThreatData('Y');
                    control.AddThreat(data.Name, data);
                    break;
            }
        }

        /// <summary>
        /// Clears both collections and fills them through the control system with seven random
        /// interceptors and five random threats.
        /// </summary>
        private void newRandomScenario()
        {
            foreach (string key in interceptors.Keys.ToArray())
                interceptors.Remove(key);
            for (int i = 0; i < 7; i++)
                addRandomInterceptor();
            foreach (string key in threats.Keys.ToArray())
                threats.Remove(key);
            for (int i = 0; i < 5; i++)
                addRandomThreat();
        }
    }

    internal enum threat_state
    {
        Pending,
        Active,
        Destroyed
    }

    internal enum msl_state
    {
        Ready,
        Launched,
        Destroyed,
        Detonated,
        LossOfComms
    }
}

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MDSharp
{
    /// <summary>
    /// Interaction logic for SaveScenarioWindow.xaml
    /// </summary>
    public partial class SaveScenarioWindow : Window
    {
        public string newScenarioFileName;
        public string status;

        public SaveScenarioWindow()
        {
            InitializeComponent();
        }

        //function to show window when "save scenario" button is clicked
        public void showSaveWindow()
        {
            status = "";
            this.ShowDialog();
        }

        //function to save scenario on click
        private void saveScenarioClick(object sender, RoutedEventArgs e)
        {
            // Only a non-empty first line with no dot is accepted. Otherwise the click does
            // nothing and the dialog stays open.
            if (!scenarioNameTextBox.GetLineText(0).Equals("") && !scenarioNameTextBox.GetLineText(0).Contains("."))
            {
                newScenarioFileName = scenarioNameTextBox.GetLineText(0);
                status = "save";
                Close();           
            }
        }

        //function to close the window when "Cancel" button is clicked
        private void cancelSaveScenarioClick(object sender, RoutedEventArgs e)
        {
            // Cleared so a caller cannot pick up a name from an earlier save.
            newScenarioFileName = "";
            status = "cancel";
            Close();
        }
    }
}

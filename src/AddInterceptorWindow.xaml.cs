/*
 * Dialog that collects an interceptor's type and x, y, z position and leaves them in its public
 * fields for the caller to read once the modal ShowDialog returns. For a "customize" opening the
 * caller sets missileType and the coordinates before calling showAddWindow. The status field
 * reports how the dialog ended: "save", "Random", "cancel", or whatever was set on opening if the
 * window was closed some other way.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MDSharp
{
    /// <summary>
    /// Interaction logic for AddInterceptorWindow.xaml
    /// </summary>
    public partial class AddInterceptorWindow : Window
    {
        
        public string missileType;
        public double x;
        public double y;
        public double z;
        public string status;

        public AddInterceptorWindow()
        {
            InitializeComponent();
        }

        //function to show window when "Add Interceptor" button is clicked
        public void showAddWindow(string operation)
        {
            // Reset so that a status from an earlier showing cannot carry over; a customize
            // opening sets it again only when a drop-down item matches.
            status = "";
            if (operation.Equals("customize"))
            {
                foreach (ComboBoxItem item in missileTypeDropDown.Items)
                {
                    // Only the last character of the item's string form is compared with
                    // missileType, so a match needs missileType to be that single character.
                    if (item.ToString().Substring(item.ToString().Length-1).Equals(missileType))
                    {
                        item.IsSelected = true;
                        status = "customize";
                    }
                }

                // AppendText adds to any text already in the box; only the save path clears the
                // boxes before closing.
                xPositionTextBox.AppendText(x.ToString());
                yPositionTextBox.AppendText(y.ToString());
                zPositionTextBox.AppendText(z.ToString());
            }
            this.ShowDialog();
        }

        //function to create Interceptor on click
        private void createInterceptorClick(object sender, RoutedEventArgs e)
        {
            if (!missileTypeDropDown.Text.Equals("Random"))
            {
                // Nothing is saved unless all three boxes parse, and the dialog then stays open.
                // The && chain stops at the first failure, but by then missileType and any
                // coordinates read before it have already been overwritten, because TryParse
                // stores 0 on failure.
                missileType = missileTypeDropDown.Text;

                //read Interceptor values from textbox and create Interceptor
                if (Double.TryParse(xPositionTextBox.GetLineText(0), out this.x) &&
                    Double.TryParse(yPositionTextBox.GetLineText(0), out this.y) &&
                    Double.TryParse(zPositionTextBox.GetLineText(0), out this.z))
                {
                    status = "save";
                    // clear the textboxes
                    xPositionTextBox.Clear();
                    yPositionTextBox.Clear();
                    zPositionTextBox.Clear();

                    this.Close();
                }
            }
            else
            {
                status = "Random";
                Close();
            }


        }

        //function to close the window when "Cancel" button is clicked
        private void cancelInterceptorCreationClick(object sender, RoutedEventArgs e)
        {
            status = "cancel";
            Close();
        }

    }
}

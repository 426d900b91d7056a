/*
 * Dialog that collects a threat's type, its x, y, z position and its x, y, z velocity, and leaves
 * them in public fields for the caller to read once the modal ShowDialog returns. For a
 * "customize" opening the caller fills these fields before calling showAddWindow, and the boxes
 * start from those values. The status field reports the outcome: "save", "Random", "cancel", or
 * the opening value if the window was closed some other way.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MDSharp
{
    /// <summary>
    /// Interaction logic for AddThreatWindow.xaml
    /// </summary>
    public partial class AddThreatWindow : Window
    {
        public string missileType;
        public double x;
        public double y;
        public double z;
        public double xVel;
        public double yVel;
        public double zVel;
        public string status;
       

        public AddThreatWindow()
        {
            InitializeComponent();
        }
        
        public void showAddWindow(string operation)
        {
            // Reset so that a status from an earlier showing cannot carry over into this one.
            status = "";
            if (operation.Equals("customize"))
            {
                foreach (ComboBoxItem item in missileTypeDropDown.Items)
                {
                    // Only the last character of the item's string form is compared with
                    // missileType, so a match needs a one-character missileType.
                    if (item.ToString().Substring(item.ToString().Length-1).Equals(missileType))
                    {
                        item.IsSelected = true;
                        status = "customize";
                    }
                }

                // AppendText adds to any existing text; the boxes are cleared only on a successful
                // save.
                xPositionTextBox.AppendText(x.ToString());
                yPositionTextBox.AppendText(y.ToString());
                zPositionTextBox.AppendText(z.ToString());
                xVelocityTextBox.AppendText(xVel.ToString());
                yVelocityTextBox.AppendText(yVel.ToString());
                zVelocityTextBox.AppendText(zVel.ToString());

            }
            this.ShowDialog();
        }

        private void createThreatClick(object sender, RoutedEventArgs e)
        {
            if (!missileTypeDropDown.Text.Equals("Random"))
            {
                // All six boxes must parse before status becomes "save". On the first failure the
                // window stays open, but missileType and the values already read, plus a 0 from
                // the failed TryParse, have replaced the old field values.
                missileType = missileTypeDropDown.Text;
                if (Double.TryParse(xPositionTextBox.GetLineText(0), out this.x) &&
                    Double.TryParse(yPositionTextBox.GetLineText(0), out this.y) &&
                    Double.TryParse(zPositionTextBox.GetLineText(0), out this.z) &&
                    Double.TryParse(xVelocityTextBox.GetLineText(0), out this.xVel) &&
                    Double.TryParse(yVelocityTextBox.GetLineText(0), out this.yVel) &&
                    Double.TryParse(zVelocityTextBox.GetLineText(0), out this.zVel))
                {
                    status = "save";
                    xPositionTextBox.Clear();
                    yPositionTextBox.Clear();
                    zPositionTextBox.Clear();
                    xVelocityTextBox.Clear();
                    yVelocityTextBox.Clear();
                    zVelocityTextBox.Clear();
                    Close();
                }
            }
            else
            {
                status = "Random";
                Close();
            }
        }

        private void cancelThreatCreationClick(object sender, RoutedEventArgs e)
        {
            status = "cancel";
            Close();
        }
    }
}

/*
 * Handles the main window's buttons. The firmware and MAC address buttons act on the DigitoolUnit
 * bound to the clicked button, and refuse with a message a unit whose op state does not match. The
 * preset, restore, confirm and password buttons call into the data model set as the window's
 * DataContext, which NApp assigns only after the window is shown.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DigitoolInterface;
using BriteNo.Digitool;

namespace BriteNo
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        DigitoolsControlsDataModel Model
        {
            // Null while the DataContext is unset or of another type.
            get { return DataContext as DigitoolsControlsDataModel; }
        }

        /// <summary>
        /// A unit not ready for firmware is refused before the file is chosen; SendFirmware checks
        /// the image and asks the user itself.
        /// </summary>
        void Firmware_Click(object sender, RoutedEventArgs e)
        {
            var unit = (sender as Button).DataContext as DigitoolUnit;
            if (unit.opState != DigitoolOpState.ReadyForFirmware)
            {
                MessageBox.Show("The unit is not ready for firmware.", "Digitool Info", MessageBoxButton.OK);
                return;
            }
            // ShowDialog returns a nullable bool, so the image is read and sent only on an
            // explicit true, when the user chose a file.
            var dialog = new Microsoft.Win32.OpenFileDialog();
            if (dialog.ShowDialog() == true)
                unit.SendFirmware(File.ReadAllBytes(dialog.FileName));
        }

        /// <summary>
        /// Writes the six hex bytes typed as 00:11:22:33:44:55 to a unit that asks for its MAC
        /// address; any other text is refused and nothing is written.
        /// </summary>
        void SetMac_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var unit = button.DataContext as DigitoolUnit;
            if (unit.opState != DigitoolOpState.NeedMacAddr)
            {
                MessageBox.Show("The unit is not asking for a MAC address.", "Digitool Info", MessageBoxButton.OK);
                return;
            }
            // Tag holds the TextBox the address is typed into.
            var parts = (button.Tag as TextBox).Text.Split(':');
            var mac = new byte[6];
            bool valid = parts.Length == 6;
            // Stops at the first bad part. The length check refuses one- or three-digit parts, and
            // hex parsing reads "1A" as 26 with no 0x prefix.
            for (int i = 0; valid && i < 6; i++)
                valid = parts[i].Length == 2 && byte.TryParse(parts[i], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out mac[i]);
            if (!valid)
            {
                MessageBox.Show("Type the MAC address as six hex bytes, e.g. 00:11:22:33:44:55.", "Digitool Info", MessageBoxButton.OK);
                return;
            }
            unit.SetMacAddress(mac[0], mac[1], mac[2], mac[3], mac[4], mac[5]);
        }

        /// <summary>
        /// Runs the action of the PresetAction bound to the clicked button.
        /// </summary>
        void PresetAction_Click(object sender, RoutedEventArgs e)
        {
            ((sender as Button).DataContext as PresetAction).Action();
        }

        void Restore_Click(object sender, RoutedEventArgs e)
        {
            Model.Presets.Restore();
        }

        void Confirm_Click(object sender, RoutedEventArgs e)
        {
            Model.ID.Confirm();
        }

        void SendPassword_Click(object sender, RoutedEventArgs e)
        {
            Model.ID.SendPassword();
        }
    }
}

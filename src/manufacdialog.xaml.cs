/*
 * Loads manufacturer data when this window opens, calling manufacU.ReadAllManufac(false) only
 * while manufacU.studioCtrl.LinkOn reports true, and reading nothing otherwise.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace BatteryStudio
{
    /// <summary>
    /// manufacturer information
    /// </summary>
    public partial class ManufacDialog : Window
    {
        public ManufacDialog()
        {
            InitializeComponent();

        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (manufacU.studioCtrl.LinkOn)
            {
                manufacU.ReadAllManufac(false);
            }
        }

    }
}

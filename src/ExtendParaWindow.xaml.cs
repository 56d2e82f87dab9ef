/*
 * Hosts the extendParaU control: on load it binds the login button's visibility to
 * studioCtrl.Login and reads all extended parameters if the link is on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

namespace BatteryStudio
{
    /// <summary>
    /// ExtendParaWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ExtendParaWindow : Window
    {
        public ExtendParaWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // VisibilityConverter maps Login to the button's visibility using the "TrueCollapsed"
            // parameter.
            Binding binding = new Binding
            {
                Source = extendParaU.studioCtrl,
                Path = new PropertyPath("Login"),
                Converter = new VisibilityConverter(),
                ConverterParameter = "TrueCollapsed",
            };
            loginButton.SetBinding(VisibilityProperty, binding);

            // Skips the initial read while not linked.
            if (extendParaU.studioCtrl.LinkOn == true)
            {
                extendParaU.ReadAllExtendPara(false);
            }
        }

        private void loginButton_Click(object sender, RoutedEventArgs e)
        {
            // Hands the login check to studioCtrl with a null argument.
            extendParaU.studioCtrl.CheckLogin(null);
        }

        private void exitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * Dialog that can open a link from the settings in the default browser and closes on OK.
 */
using System;
using System.Diagnostics;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;

namespace LorviVia.gui
{
    public partial class WibuRuntimeDialog : Window
    {
        public WibuRuntimeDialog()
        {
            InitializeComponent();            

            // A blank setting leaves the hyperlink without a target or handler.
            if(!string.IsNullOrWhiteSpace(utils.SettingsUtil.WIBUKEYRUNTIMELINK))
            {
                this.hyperLinkWibuRuntime.NavigateUri = new Uri(utils.SettingsUtil.WIBUKEYRUNTIMELINK);

                this.hyperLinkWibuRuntime.RequestNavigate += (sender, e) =>
                {
                    // UseShellExecute makes the operating system open the link with its default
                    // handler instead of starting it as a program.
                    Process.Start(new ProcessStartInfo(utils.SettingsUtil.WIBUKEYRUNTIMELINK) { UseShellExecute = true });
                };
            }
        }

        private async void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

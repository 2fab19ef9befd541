using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorviVia.aspects;
using LorviVia.gui;
using LorviVia.utils;
using LorviVia.wibuKeyUtils;

namespace OpmClient.gui
{
    /// <summary>
    /// Login with the connected key: reading the key raises Authentification_Successfull, and the
    /// main window then asks the server for the key owner's rights.
    /// </summary>
    [LoggingAspect]
    public partial class AuthenticationPanel : UserControl
    {
        private MessagePanel pnlMessage;

        public event EventHandler Authentification_Successfull;

        public AuthenticationPanel()
        {
            InitializeComponent();
            pnlMessage = new MessagePanel();
            PnlMessages.Children.Add(pnlMessage);
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            pnlMessage.Reset();
            string error = WibuKeyHandler.Load(1);
            Mouse.OverrideCursor = null;

            if (error != null)
            {
                pnlMessage.SetError(error);
                return;
            }

            BtnLogin.IsEnabled = false;
            Authentification_Successfull?.Invoke(this, EventArgs.Empty);
        }

        public void SetUserName(string userName)
        {
            LblUserName.Content = userName;
        }

        /// <summary>
        /// Forgets the keys, the user id and the name, and offers the login again.
        /// </summary>
        public void Logout()
        {
            WibuKeyHandler.ResetActiveKeys();
            SettingsUtil.SetUserId(null);
            LblUserName.Content = "";
            pnlMessage.Reset();
            BtnLogin.IsEnabled = true;
        }
    }
}

/*
 * Runs the main window through login and logout. The constructor sets up the title and, if
 * configured, the auto-updater. It shows the authentication panel and listens for its success
 * event, then applies the optional title and menu colour. On success, the handler asks the server
 * for the rights of the active key and shows one menu button per permitted form. On failure, it
 * logs the user out again and shows a message. Menu buttons swap the main panel's content.
 * ResetMenuButtons is shared by login and logout, so each login starts with a hidden menu.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using OpmClient.gui;
using LorviVia.aspects;
using LorviVia.gui;
using LorviVia.utils;
using LorviVia.resources;
using AutoUpdaterDotNET;
using LorviVia.wibuKeyUtils;
using OpmDataObjects.Responses;

namespace OpmClient
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    [LoggingAspect]
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One instance is kept for the window's whole life. Logout re-adds this same object, so
        /// the success handler subscribed in the constructor stays attached.
        /// </summary>
        private AuthenticationPanel authenticationPanel;

        private readonly log4net.ILog logger = log4net.LogManager.GetLogger("OpmClient.MainWindows");

        /**
        * Constructor
        */
        public MainWindow()
        {
            WibuKeyUtil.CheckAndHandleWibuRuntime();

            InitializeComponent();

            //add version info to the title
            Title = "Option Manager Client (" + SettingsUtil.GetVersionPatch() + ")";

            //auto update
            if (!string.IsNullOrWhiteSpace(SettingsUtil.OPMCLIENTUPDATEURL))
            {
                // Auto-update runs only when an update URL is configured. The remind-later button
                // is hidden and check errors are not shown to the user.
                AutoUpdater.ShowRemindLaterButton = false;
                AutoUpdater.ReportErrors = false;

                //update with basic auth, if filled in config
                if (!string.IsNullOrWhiteSpace(SettingsUtil.OPMUPDATEBASICAUTHUSER) && 
                    !string.IsNullOrWhiteSpace(SettingsUtil.OPMUPDATEBASICAUTHPASSWORD)) {
                    // Set only when both user and password are non-blank. One credentials object
                    // serves the changelog, download and XML requests.
                    BasicAuthentication basicAuthentication = new BasicAuthentication(
                        SettingsUtil.OPMUPDATEBASICAUTHUSER, 
                        SettingsUtil.OPMUPDATEBASICAUTHPASSWORD);
                    AutoUpdater.BasicAuthChangeLog = basicAuthentication;
                    AutoUpdater.BasicAuthDownload = basicAuthentication;
                    AutoUpdater.BasicAuthXML = basicAuthentication;
                }

                // Called after the credentials are assigned, so the update check already uses
                // them.
                AutoUpdater.Start(SettingsUtil.OPMCLIENTUPDATEURL);


            }

            //create authentification panel
            authenticationPanel = new AuthenticationPanel();
            // The login panel is the first content of mainPanel. Menu panels later replace it.
            mainPanel.Children.Add(authenticationPanel);

            //register login event
            authenticationPanel.Authentification_Successfull += EventHandlerFunction_Authentification_Successfull;

            //optional setting: title
            string title = SettingsUtil.TITLE;
            // With TITLE "Test", " (Test)" is appended to the label. A blank setting appends
            // nothing.
            LblTitle.Text += !string.IsNullOrWhiteSpace(title) ? " (" + title + ")" : "";

            //optional setting: menu color
            string menuColorStr = SettingsUtil.MENUCOLOR;
            if (!string.IsNullOrWhiteSpace(menuColorStr))
            {
                //General info about Brushes in WPF
                //https://learn.microsoft.com/en-us/dotnet/api/System.Windows.Media.Brushes?view=windowsdesktop-7.0
                //color codes
                //https://learn.microsoft.com/de-de/dotnet/api/system.windows.media.brushconverter.convertfromstring?view=windowsdesktop-7.0#system-windows-media-brushconverter-convertfromstring(system-string)

                BrushConverter convert = new BrushConverter();
                // Accepts named colours or hex codes such as "#FF336699". A value that cannot be
                // parsed throws here, inside the constructor.
                var converted = (Brush)convert.ConvertFrom(menuColorStr);

                // The same brush instance colours both the menu grid and the functions text.
                GridMenu.Background = converted;
                TxtFunctions.Background = converted;
            }
        }

        /**
         * Load a new panel into the empty container panel
         */
        private void LoadNewPanel(Func<UIElement> panelToLoadCreateFunction)
        {
            // The panel is passed as a factory, so its construction is left to
            // PanelUtil.ClearGridAndLoadNewPanel.
            PanelUtil.ClearGridAndLoadNewPanel(mainPanel, panelToLoadCreateFunction);
        }

        /**
         * EventHandlerFunction: after login, key and user with rights is available
         */
        public void EventHandlerFunction_Authentification_Successfull(object? sender, EventArgs e)
        {
            // Hides everything first, so only the rights returned for this key are shown.
            ResetMenuButtons();

            RequestConnectorFunctionResponse<GetUserGroupRightsByKeyResponse> resp = RestConnectorFunctions.GetUserGroupRightsByKey(WibuKeyHandler.GetActiveKey1());

            // A failed request shows errorLoadingKeyApi. A successful one with no response object
            // or no UserId counts as an invalid key and shows notValidKey.
            if (resp.Success && resp.ResponseObject?.UserId != null)
            {
                //save user id
                SettingsUtil.SetUserId(resp.ResponseObject.UserId);

                //enable specific menu items
                RestConnectorFunctions.WriteLog(RestConnectorFunctions.CnLogin, "Authentification successful (" + WibuKeyHandler.GetActiveKey1().SerialText + ")");

                //change username LABEL
                string usernameStr = resp.ResponseObject.UserName != null ? resp.ResponseObject.UserName : "";
                authenticationPanel.SetUserName(usernameStr); //a little dirty, it was clean before the key app
                LblUsername.Text = usernameStr;

                LblFunctions.Visibility = Visibility.Visible;

                // Each form id is compared with the Menu values, and unknown ids are ignored. For
                // example, Forms containing only (int)Menu.MoveOptions makes only BtnMoveOptions
                // visible.
                if (resp.ResponseObject.Forms != null && resp.ResponseObject.Forms.Count > 0)
                {
                    foreach (int form in resp.ResponseObject.Forms)
                    {
                        if (form == (int)Menu.AddOptionSetToKey) BtnAddOptionSetToKey.Visibility = Visibility.Visible;
                        if (form == (int)Menu.MoveOptions) BtnMoveOptions.Visibility = Visibility.Visible;
                        if (form == (int)Menu.DisplayKeyContent) BtnDisplayKeyContent.Visibility = Visibility.Visible;
                        if (form == (int)Menu.DeleteKeyContent) BtnDeleteKeyContent.Visibility = Visibility.Visible;
                    }
                }

                // Logout is shown for every successful login, even one with no permitted forms.
                BtnLogout.Visibility = Visibility.Visible;
            }
            else
            {
                RestConnectorFunctions.WriteLog(RestConnectorFunctions.CnLogin, "ERROR: Autentification failed for key: " + WibuKeyHandler.GetActiveKey1().SerialText);

                // Sends the user back to authentication. The menu is already hidden by
                // ResetMenuButtons above.
                authenticationPanel.Logout();

                if (!resp.Success)
                {
                    MessageBox.Show(Lang.errorLoadingKeyApi);
                }
                else
                {
                    MessageBox.Show(Lang.notValidKey);
                }
            }
        }

        /**
         * Menu button click
         */
        private void Menu_Click(Object sender, RoutedEventArgs e)
        {
            
        }

        //Menu: Add Option Set To Key
        private void AddOptionSetToKey_Click(Object sender, RoutedEventArgs e)
        {
            LoadNewPanel(() => new AddOptionSetToKey());
        }

        //Menu: Display Key Content
        private void DisplayKeyContent_Click(Object sender, RoutedEventArgs e)
        {
            // The same panel class serves two menus: false here for display, true in
            // DeleteKeyContent_Click.
            LoadNewPanel(() => new DisplayKeyContent(false));
        }

        //Menu: Move Option
        private void MoveOptions_Click(Object sender, RoutedEventArgs e)
        {
            LoadNewPanel(() => new MoveOptions());
        }

        //Menu: Delete Key Content
        private void DeleteKeyContent_Click(Object sender, RoutedEventArgs e)
        {
            LoadNewPanel(() => new DisplayKeyContent(true));
        }

        //Menu: Logout
        private void Logout_Click(Object sender, RoutedEventArgs e)
        {
            // The wait cursor is set for the whole logout and cleared at the end.
            Mouse.OverrideCursor = Cursors.Wait;

            ResetMenuButtons();

            LblUsername.Text = "";

            authenticationPanel.Logout();
            // Removes any loaded menu panel before the same authentication panel is put back.
            mainPanel.Children.Clear();
            mainPanel.Children.Add(authenticationPanel);

            Mouse.OverrideCursor = null;
        }

        //Menu: Help & Support
        private void HelpSupport_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.ProcessStartInfo procInfo = new System.Diagnostics.ProcessStartInfo();
                procInfo.FileName = SettingsUtil.OPMHELPSUPPORTLINK;
                // Shell execution lets the system open the configured link or file with its
                // default handler.
                procInfo.UseShellExecute = true;
                System.Diagnostics.Process.Start(procInfo);
            } catch (Exception ex)
            {
                // Only the message is logged, and the user gets no feedback.
                logger.Error(ex.Message);
            }
            
        }

        //reset menu buttons
        private void ResetMenuButtons()
        {
            // The functions heading, the items and logout are collapsed; a login shows them again.
            LblFunctions.Visibility = Visibility.Collapsed;
            BtnAddOptionSetToKey.Visibility = Visibility.Collapsed;
            BtnDisplayKeyContent.Visibility = Visibility.Collapsed;
            BtnMoveOptions.Visibility = Visibility.Collapsed;
            BtnDeleteKeyContent.Visibility = Visibility.Collapsed;
            BtnLogout.Visibility = Visibility.Collapsed;
        }

    }
}

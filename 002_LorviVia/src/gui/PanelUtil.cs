/*
 * Swaps the content of a Grid for a newly built panel while a wait cursor is shown. The admin
 * variants first check the admin key for the given user id and load nothing if the check fails.
 * Errors while checking the key or building the panel are logged and shown in a message box
 * instead of being thrown to the caller.
 */
using LorviVia.resources;
using LorviVia.wibuKeyUtils;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;

namespace LorviVia.gui
{
    public static class PanelUtil
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PanelUtil));

        public static void ClearGridAndLoadNewAdminPanel(Grid gridToLoadInto, Func<UIElement> panelToLoadCreateFunction, int userId)
        {
            OverrideMouseCursorToWait();
            if(CheckAdminKey(userId))
            {
                LoadPanel(gridToLoadInto, panelToLoadCreateFunction);
            }            
            ResetOverrideMouseCursor();

        }

        public static async Task ClearGridAndLoadNewAdminPanelAsync(Grid gridToLoadInto, Func<UIElement> panelToLoadCreateFunction, int userId)
        {
            OverrideMouseCursorToWait();
            if (CheckAdminKey(userId))
            {
                await LoadPanelAsync(gridToLoadInto, panelToLoadCreateFunction);
            }
            ResetOverrideMouseCursor();
        }

        public static void ClearGridAndLoadNewPanel(Grid gridToLoadInto, Func<UIElement> panelToLoadCreateFunction)
        {
            OverrideMouseCursorToWait();
            LoadPanel(gridToLoadInto, panelToLoadCreateFunction);
            ResetOverrideMouseCursor();
        }


        private static void ResetOverrideMouseCursor()
        {            
            Mouse.OverrideCursor = null; // Restore default cursor
        }

        private static void OverrideMouseCursorToWait()
        {            
            Mouse.OverrideCursor = Cursors.Wait; // Display waiting cursor
        }

        /// <summary>
        /// The panel is built before the grid is cleared, so if the factory throws, the grid keeps
        /// its old content.
        /// </summary>
        private static void LoadPanel(Grid gridToLoadInto, Func<UIElement> panelToLoadCreateFunction)
        {
            try
            {
                UIElement newPanel = panelToLoadCreateFunction();
                gridToLoadInto.Children.Clear();
                gridToLoadInto.Children.Add(newPanel);
            }
            catch (Exception e)
            {
                Logger.Error("Error Loading Panel", e);
                System.Windows.MessageBox.Show("Error Loading Panel: " + e.Message);
            }
        }

        /// <summary>
        /// The factory and grid change run through the application Dispatcher, which WPF needs for
        /// touching UI elements. Task.Run only makes the call awaitable, and the caller resets the
        /// cursor after it finishes.
        /// </summary>
        private static async Task LoadPanelAsync(Grid gridToLoadInto, Func<UIElement> panelToLoadCreateFunction)
        {
            await Task.Run(() =>
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    LoadPanel(gridToLoadInto, panelToLoadCreateFunction);
                });
            });
        }

        /// <summary>
        /// Returns true only when the key check passes. A failed check or an exception shows a
        /// message and returns false, so loading is skipped.
        /// </summary>
        private static bool CheckAdminKey(int userId)
        {
            try
            {
                if(WibuKeyUtilAdmin.CheckAdminKey(userId))
                {
                    return true;
                }            
                else
                {
                    // The text holds the two characters backslash and n, which are turned into
                    // real line breaks here.
                    System.Windows.MessageBox.Show(Lang.adminKeyError.Replace("\\n", "\n"));
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error checking Admin Key", e);
                System.Windows.MessageBox.Show("Error checking Admin Key: " + e.Message);
            }
            return false;
        }

    }
}

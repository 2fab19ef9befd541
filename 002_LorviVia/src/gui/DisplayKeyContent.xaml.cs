/*
 * Drives a view that reads the key in slot 1, shows its content beside the server's data, and can
 * print it as a PDF, rewrite it from a server-calculated update, or delete it. Each click handler
 * sets a wait cursor, then calls disableButtons and ReadKey or BurnOrDeleteKey on a worker thread.
 * Changes to keyInfoPanel and to the buttons are sent to the UI thread through the dispatcher.
 * ReadKey loads keyInfoPanel and Print_Click reads from it, so printing uses whatever the last
 * read put there. isDelete is fixed in the constructor and decides whether the delete button and
 * the delete-specific hints appear.
 */
using Microsoft.Reporting.NETCore;
using LorviVia.aspects;
using LorviVia.utils;
using LorviVia.resources;
using LorviVia.wibuKeyUtils;
using OpmDataObjects.Responses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using OpmDataObjects.SharedObjects;
using System.Windows.Input;
using System.Diagnostics;

namespace LorviVia.gui
{
    /// <summary>
    /// Interaction logic for DisplayKeyContent.xaml
    /// </summary>
    [LoggingAspect]
    public partial class DisplayKeyContent : UserControl
    {
        private MessagePanel pnlMessage;
        private KeyInfoPanel keyInfoPanel;
        /// <summary>
        /// Set once by the constructor. It selects the title, whether the delete button is visible,
        /// and which hint ReadKey shows after a clean read.
        /// </summary>
        private bool isDelete = false;

        /// <summary>
        /// The key panel starts without key data, and the message panel asks the user to connect a
        /// key.
        /// </summary>
        public DisplayKeyContent(bool isDelete)
        {
            InitializeComponent();
            this.isDelete = isDelete;
            LblTitle.Content = isDelete ? Lang.deleteKeyContent : Lang.displayKeyContent;
            BtnDelete.Visibility = isDelete ? Visibility.Visible : Visibility.Collapsed;
            pnlMessage = new MessagePanel();
            PnlMessages.Children.Add(pnlMessage);
            pnlMessage.SetInfo(Lang.connectKeyAndRead);
            keyInfoPanel = new KeyInfoPanel(null, false, false);
            PnlKeyInfo.Children.Add(keyInfoPanel);
        }

        /// <summary>
        /// Runs the read off the UI thread so the window stays responsive. The cursor is restored
        /// only after the task ends, and ReadKey re-enables the buttons itself.
        /// </summary>
        private async void Read_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            await Task.Run(
                () =>
                {
                    disableButtons();
                    pnlMessage.Reset();
                    pnlMessage.SetInfo(Lang.startReadingKey);
                    ReadKey();
                });
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Unlike a delete, a reburn does not read the key again afterwards. The panel keeps the
        /// data shown before the burn unless the key is no longer active.
        /// </summary>
        private async void Reburn_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            await Task.Run(
                () =>
                {
                    disableButtons();
                    pnlMessage.Reset();
                    BurnOrDeleteKey(false);
                });
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Builds a PDF from the report definition and fills its parameters from the data last
        /// loaded into keyInfoPanel. The PDF is then opened with the shell's default handler.
        /// </summary>
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            var localReport = new LocalReport();

            // The report definition lies in the program's folder, wherever the program is started.
            localReport.ReportPath = Path.Combine(AppContext.BaseDirectory, "reports", "KeyReport.rdlc");
            List<ReportParameter> pl = new List<ReportParameter>();
            GetKeyDataResponse.KeyDataObject keyData = keyInfoPanel.GetKeyData();
            // Without loaded key data the parameter list stays empty, and SetParameters receives
            // nothing.
            if (keyData != null)
            {
                pl.Add(new ReportParameter("KeyHeaderValue", keyInfoPanel.GetSerialKey(), true));
                string keyInfoLine1 = "Key: <b>" + keyInfoPanel.GetSerialKey() + "</b> ";
                keyInfoLine1 += "(Machine Number: <b>" + keyData.McSerialNo + "</b> ";
                keyInfoLine1 += "/ Customer: <b>" + keyData.UserName + "</b>) ";
                string keyInfoLine2 = "m/c-family: <b>" + keyData.McFamilyName + "</b>, ";
                keyInfoLine2 += "key-type: <b>" + keyData.KeyTypeName + "</b> ";
                if (keyData.ExpireDate != null)
                {
                    keyInfoLine2 += "(expire date: <b>" + keyData.ExpireDate.Value.ToString("dd.MM.yyyy") + "</b>)";
                } else if (keyData.ExpireCounter != null && keyData.ExpireCounter != 0)
                {
                    // The counter is shown multiplied by 1500, so a stored 2 prints 3000. A zero
                    // counter is treated as no counter.
                    keyInfoLine2 += "(expire counter: <b>" + keyData.ExpireCounter * 1500 + "</b>)";
                } else
                {
                    // Option slots run from 1 to 30. The first 30 names fill OptionValue1 to
                    // OptionValue30, and later ones are dropped because the counter only advances
                    // inside the if. The while loop pads the rest with a single space, so 4
                    // options give 4 names and 26 blanks.
                    var optionCounter = 1;
                    if (keyInfoPanel.GetOptions() != null)
                    {
                        foreach(var option in keyInfoPanel.GetOptions())
                        {
                            if (optionCounter <= 30)
                            {
                                pl.Add(new ReportParameter("OptionValue" + optionCounter++, option.Name, true));
                            }
                        }
                    }
                    while (optionCounter <= 30)
                    {
                        pl.Add(new ReportParameter("OptionValue" + optionCounter++, " ", true));
                    }
                }
                pl.Add(new ReportParameter("KeyInfoLineValue1", keyInfoLine1, true));
                pl.Add(new ReportParameter("KeyInfoLineValue2", keyInfoLine2, true));
            }
            localReport.SetParameters(pl);

            // Render the report
            byte[] pdfReportBytes;
            try
            {
                // Any render failure ends the handler with a message, and nothing is written to
                // disk.
                pdfReportBytes = localReport.Render(format: "PDF");
            }
            catch (Exception)
            {
                MessageBox.Show("Could not create the report.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                Mouse.OverrideCursor = null;
                return;
            }
            // A new name in the temp folder ending in ".pdf", so the shell picks the PDF viewer by
            // extension; the file stays for the viewer.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
            File.WriteAllBytes(path, pdfReportBytes);
            try
            {
                // UseShellExecute lets the shell choose the program for the file by its extension
                // rather than starting the file itself.
                Process pr = new Process { StartInfo = { FileName = @path, UseShellExecute = true } };
                pr.Start();
            }
            catch (Exception)
            {
                MessageBox.Show("Could not open the file.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Asks for confirmation first. After the delete the key is read again, so the panel and
        /// buttons show the state the key was left in.
        /// </summary>
        private async void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show(Lang.reallyWantToDeleteKey, "", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                await Task.Run(
                    () =>
                    {
                        disableButtons();
                        pnlMessage.Reset();
                        BurnOrDeleteKey(true);
                        ReadKey();
                    });
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Runs on a worker thread. It clears the panel, loads slot 1, and sends the key's context
        /// data to the server for evaluation. A missing reply becomes a WibuKeyInfo carrying
        /// errorLoadingKeyApi, so a single Error check covers both an API failure and a server-side
        /// error.
        /// </summary>
        private void ReadKey()
        {
            Application.Current.Dispatcher.Invoke(() => { keyInfoPanel.ResetKeyDataFromPanel(); });
            string errorMessage = WibuKeyHandler.Load(1);
            // The evaluation runs only when a key is active and the load reported no error.
            if (WibuKeyHandler.TryGetActiveKey1(out var key) && errorMessage == null)
            {
                var keyInfo = RestConnectorFunctions.EvaluateKeyContent(key.ContextData).ResponseObject?.WibuKeyInfo ?? new WibuKeyInfo { Error = Lang.errorLoadingKeyApi };
                if (keyInfo.Error == null)
                {
                    var resp = RestConnectorFunctions.GetCompareKey(key, keyInfo);
                    // A difference listed in the compare reply triggers the reburn hint. That
                    // means a group level, options present only in the database, or options
                    // missing from it. Otherwise the hint depends on isDelete.
                    if (resp.Success && resp.ResponseObject?.KeyData != null && (resp.ResponseObject.KeyData.GroupLevelId != null || resp.ResponseObject.KeyData.OptionsAdditionalInDb != null || resp.ResponseObject.KeyData.OptionsMissingFromDb != null))
                    {
                        pnlMessage.SetWarning(Lang.differencesBetweenKeyAndDatabase);
                        pnlMessage.SetInfo(Lang.reburnToActualizeKey);
                    } else if (isDelete)
                    {
                        pnlMessage.SetInfo(Lang.printDeleteOrReburn);
                    } else
                    {
                        pnlMessage.SetInfo(Lang.printOrReburn);
                    }
                    // Key data is fetched even when differences were found. The panel update is
                    // dispatched to the UI thread because this method runs on a worker.
                    var keyDataResponse = RestConnectorFunctions.GetKeyData(key);
                    Application.Current.Dispatcher.Invoke(
                        () =>
                        {
                            keyInfoPanel.LoadKeyDataToPanel(key, keyDataResponse.ResponseObject);
                        });
                }
                else
                {
                    errorMessage = keyInfo.Error;
                }
            }
            // On error the earlier hints are cleared so only the error stays. The action buttons
            // are re-enabled only without an error, while Read is re-enabled in both cases.
            if (errorMessage != null)
            {
                pnlMessage.Reset();
                pnlMessage.SetError(errorMessage);
            } else
            {
                Application.Current.Dispatcher.Invoke(() => { return BtnReburn.IsEnabled = true; });
                Application.Current.Dispatcher.Invoke(() => { return BtnPrint.IsEnabled = true; });
                Application.Current.Dispatcher.Invoke(() => { return BtnDelete.IsEnabled = true; });
            }
            Application.Current.Dispatcher.Invoke(() => { return BtnRead.IsEnabled = true; });
        }

        /// <summary>
        /// Runs on a worker thread. It loads slot 1 through LoadAndCompareSerial and evaluates the
        /// key as ReadKey does. It then asks the server for a calculated update and writes it to
        /// the key. For a delete, the server record is removed before the update is calculated.
        /// </summary>
        private void BurnOrDeleteKey(bool delete)
        {
            if (delete)
            {
                pnlMessage.SetWarning(Lang.startDeleteKey);
            } else
            {
                pnlMessage.SetWarning(Lang.startBurningKey);
            }
            pnlMessage.SetInfo(Lang.doNotRemoveKey);

            string errorMessage = WibuKeyHandler.LoadAndCompareSerial(1);
            if (WibuKeyHandler.TryGetActiveKey1(out var activeKey) && errorMessage == null)
            {
                var keyInfo = RestConnectorFunctions.EvaluateKeyContent(activeKey.ContextData).ResponseObject?.WibuKeyInfo ?? new WibuKeyInfo { Error = Lang.errorLoadingKeyApi };
                if (keyInfo.Error == null)
                {
                    RestConnectorFunctions.GetCompareKey(activeKey, keyInfo);
                    if (delete)
                    {
                        // For a delete the server record is removed first; the update then
                        // calculated writes that emptied state to the key. A delete the server
                        // does not confirm with an empty reply leaves the key as it is.
                        var deleteResponse = RestConnectorFunctions.DeleteKey(activeKey.SerialText);
                        if (!deleteResponse.Success || !string.IsNullOrWhiteSpace(deleteResponse.ResponseObject))
                        {
                            errorMessage = deleteResponse.Success ? deleteResponse.ResponseObject : deleteResponse.ErrorMessage;
                        }
                    }
                    // The update is still calculated after a failed delete. The errorMessage check
                    // below then keeps it from being written.
                    var reburnResponse = RestConnectorFunctions.CalculateKeyUpdate(activeKey.SerialText);
                    var wibuKeyReburnObject = reburnResponse.ResponseObject?.WibuKeyReburnObject ?? new WibuKeyReburnObject { Error = Lang.errorLoadingKeyApi };
                    if (errorMessage == null && string.IsNullOrWhiteSpace(wibuKeyReburnObject.Error))
                    {
                        // Update 1 is written for both actions. A burn also writes updates 2 and
                        // 3, each only if the one before succeeded, so the first failure stops the
                        // chain and its message is reported.
                        wibuKeyReburnObject.ConvertRemoteUpdatesFromBase64();
                        errorMessage = WibuKeyUtil.Update_Key(wibuKeyReburnObject.RemoteUpdate1, 1);
                        if (!delete)
                        {
                            if (errorMessage == null)
                            {
                                errorMessage = WibuKeyUtil.Update_Key(wibuKeyReburnObject.RemoteUpdate2, 1);
                            }
                            if (errorMessage == null)
                            {
                                errorMessage = WibuKeyUtil.Update_Key(wibuKeyReburnObject.RemoteUpdate3, 1);
                            }
                        }
                    }
                    else
                    {
                        // ??= keeps an earlier delete error in preference to the update's own
                        // error.
                        errorMessage ??= wibuKeyReburnObject.Error;
                    }
                }
                else
                {
                    errorMessage = keyInfo.Error;
                }
            }
            // Without an active key the panel is cleared and only the error is shown, with no
            // reburn hint.
            if (!WibuKeyHandler.HasActiveKey1())
            {
                Application.Current.Dispatcher.Invoke(() => { keyInfoPanel.ResetKeyDataFromPanel(); });
                pnlMessage.Reset();
                pnlMessage.SetError(errorMessage);
            } else if (errorMessage != null)
            {
                pnlMessage.Reset();
                if (delete)
                {
                    pnlMessage.SetWarning(Lang.keyDeleteError);
                } else
                {
                    pnlMessage.SetWarning(Lang.keyBurningError);
                }
                pnlMessage.SetInfo(Lang.executeReburn);
                pnlMessage.SetError(errorMessage);
            } else
            {
                if (delete)
                {
                    pnlMessage.SetWarning(Lang.keySuccessfullyDeleted);
                } else
                {
                    pnlMessage.SetWarning(Lang.keySuccessfullyBurned);
                }
                pnlMessage.SetInfo(Lang.saveToRemoveKey);
            }
            Application.Current.Dispatcher.Invoke(() => { return BtnRead.IsEnabled = true; });
            // The action buttons come back only while a key is still active. Read is re-enabled in
            // every case.
            if (WibuKeyHandler.HasActiveKey1())
            {
                Application.Current.Dispatcher.Invoke(() => { return BtnReburn.IsEnabled = true; });
                Application.Current.Dispatcher.Invoke(() => { return BtnPrint.IsEnabled = true; });
                Application.Current.Dispatcher.Invoke(() => { return BtnDelete.IsEnabled = true; });
            }
        }

        /// <summary>
        /// Each change is marshalled to the UI thread because the callers run on a worker thread.
        /// Invoke waits for completion, so all four buttons are disabled before the reset and the
        /// key work begin.
        /// </summary>
        private void disableButtons()
        {
            Application.Current.Dispatcher.Invoke(() => { return BtnRead.IsEnabled = false; });
            Application.Current.Dispatcher.Invoke(() => { return BtnReburn.IsEnabled = false; });
            Application.Current.Dispatcher.Invoke(() => { return BtnPrint.IsEnabled = false; });
            Application.Current.Dispatcher.Invoke(() => { return BtnDelete.IsEnabled = false; });
        }
    }
}

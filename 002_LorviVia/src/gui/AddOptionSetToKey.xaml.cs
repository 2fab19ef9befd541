/*
 * Drives a WPF page that attaches an option set to the connected key in four user steps. Display
 * loads and checks the set. Read loads the key and compares its type with the set's. Add asks the
 * server to attach the set, then burns the computed updates onto the key. Reburn repeats the burn
 * alone. The three child panels and the button enable flags are the shared state: each handler
 * first turns all buttons off and ends by enabling only those that fit the next step, and key and
 * server work inside Task.Run reaches the controls through the application dispatcher.
 */
using System;
using System.Threading.Tasks;
using LorviVia.resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LorviVia.aspects;
using log4net;
using LorviVia.utils;
using OpmDataObjects.Responses;
using OpmDataObjects.SharedObjects;
using System.Web;
using LorviVia.wibuKeyUtils;
using System.Text.RegularExpressions;

namespace LorviVia.gui;

/// <summary>
/// Interaktionslogik für AddOptionSetToKey.xaml
/// </summary>
[LoggingAspect]
public partial class AddOptionSetToKey : UserControl
{
    /// <summary>
    /// Holds the warnings, infos and errors; handlers call Reset before writing, so each step shows
    /// only its own messages.
    /// </summary>
    private MessagePanel pnlMessage;
    /// <summary>
    /// Supplies the option set, its id and its options; Add_Click and ReadKey work on the set that
    /// Display_Click loaded here.
    /// </summary>
    private OptionSetInfoPanel optionSetInfoPanel;
    /// <summary>
    /// Shows the data of the key that was read plus the machine serial entry; ReadKey fills it, and
    /// a burn that loses the key clears it.
    /// </summary>
    private KeyInfoPanel keyInfoPanel;

    public AddOptionSetToKey()
    {
        // Must run first, because the panels below are added into containers defined in the XAML,
        // which exist only after this call.
        InitializeComponent();

        pnlMessage = new MessagePanel();
        PnlMessages.Children.Add(pnlMessage);

        // Same prompt that Reset_Click shows, so a fresh page and a reset page look alike.
        pnlMessage.SetInfo(Lang.enterOptionSetNumberAndDisplay);

        optionSetInfoPanel = new OptionSetInfoPanel();
        PnlOptionSetInfo.Children.Add(optionSetInfoPanel);

        keyInfoPanel = new KeyInfoPanel(null, false, true);
        PnlKeyInfo.Children.Add(keyInfoPanel);
            
    }

    /// <summary>
    /// Returns the page to its start state: panels cleared, prompt shown, and Display the only
    /// enabled button, since Reset itself stays off after disableButtons.
    /// </summary>
    private void Reset_Click(object sender, RoutedEventArgs e)
    {
        Mouse.OverrideCursor = Cursors.Wait;

        disableButtons();
        pnlMessage.Reset();
        optionSetInfoPanel.ResetOptionSet();
        keyInfoPanel.ResetKeyDataFromPanel();
        pnlMessage.SetInfo(Lang.enterOptionSetNumberAndDisplay);

        BtnDisplay.IsEnabled = true;
        BtnRead.IsEnabled = false;
        BtnAdd.IsEnabled = false;
        BtnReburn.IsEnabled = false;

        Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Loads the entered option set and decides whether the page may move on to reading the key;
    /// only a set that loads and has no FldWbxId passes.
    /// </summary>
    private async void Display_Click(object sender, RoutedEventArgs e)
    {
        Mouse.OverrideCursor = Cursors.Wait;
            
        disableButtons();
        pnlMessage.Reset();
        optionSetInfoPanel.LoadData();

        var optionSet = optionSetInfoPanel.GetOptionSet();
        // A null set after LoadData counts as an invalid number; Display stays on so the user can
        // enter another.
        if (optionSet == null)
        {
            BtnDisplay.IsEnabled = true;
            BtnRead.IsEnabled = false;
            pnlMessage.SetWarning(Lang.noValidNumber);
            pnlMessage.SetInfo(Lang.enterValidOptionSetNumber);
        }
        else if (optionSet.FldWbxId != null)
        {
            // A set whose FldWbxId is filled is reported as already used and cannot be read
            // against a key.
            BtnDisplay.IsEnabled = true;
            BtnRead.IsEnabled = false;
            pnlMessage.SetWarning(Lang.optionSetHasBeenUsed);
            pnlMessage.SetInfo(Lang.enterValidOptionSetNumber);
        }
        else
        {
            // Only a free set enables Read, and Display is turned off, so the set can only be
            // changed afterwards through Reset.
            BtnRead.IsEnabled = true;
            BtnDisplay.IsEnabled = false;
            pnlMessage.SetInfo(Lang.connectKeyToPC);
        }

        // Reset is enabled on every branch.
        BtnReset.IsEnabled = true;
        Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Reads the key on a thread-pool thread so the window stays responsive; ReadKey decides which
    /// buttons come back on.
    /// </summary>
    private async void Read_Click(object sender, RoutedEventArgs e)
    {
        Mouse.OverrideCursor = Cursors.Wait;

        await Task.Run(() =>
        {
            disableButtons();
            pnlMessage.Reset();
            pnlMessage.SetInfo(Lang.startReadingKey);
            ReadKey();
        });

        // After the await, execution is back on the UI thread, so the cursor is cleared there.
        Mouse.OverrideCursor = null;
    }

    private async void Add_Click(object sender, RoutedEventArgs e)
    {
        Mouse.OverrideCursor = Cursors.Wait;

        // Panel values are read here, on the UI thread, before Task.Run, because the panels are
        // WPF controls owned by that thread.
        var optionSetNr = optionSetInfoPanel.GetOptionSetId();
        var sMCSerial = keyInfoPanel.GetMcSerialNo();
        var fldMCSerialVisible = keyInfoPanel.GetMcSerialIsVisible();

        // Strips only leading and trailing whitespace, e.g. "  0123 " becomes "0123"; inner spaces
        // stay and then fail the number check.
        sMCSerial = Regex.Replace(sMCSerial, "^\\s+|\\s+$","");

        await Task.Run(() =>
        {
            disableButtons();
            pnlMessage.Reset();
            // The set is checked again with the same two rules as Display_Click before any request
            // is sent.
            var optionSet = optionSetInfoPanel.GetOptionSet();
            if (optionSet == null)
            {
                Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnDisplay.IsEnabled = true));
                Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnRead.IsEnabled = false));
                pnlMessage.SetWarning(Lang.noValidNumber);
                pnlMessage.SetInfo(Lang.enterValidOptionSetNumber);
            }
            else if (optionSet.FldWbxId != null)
            {
                Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnDisplay.IsEnabled = true));
                Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnRead.IsEnabled = false));
                pnlMessage.SetWarning(Lang.optionSetHasBeenUsed);
                pnlMessage.SetInfo(Lang.enterValidOptionSetNumber);
            }
            else
            {
                // When the panel reports the serial field as hidden, the serial is passed on
                // without the checks below.
                if (fldMCSerialVisible == false)
                {
                    AddOptionSetToKeyFunction(optionSetNr, sMCSerial);
    
                }    
                else
                {
                    
                    // A visible serial must be non-blank, at most 13 characters long and parse as
                    // a long: "1234567890123" passes, "12345678901234" fails the length check,
                    // "12A4" fails the parse.
                    if (String.IsNullOrWhiteSpace(sMCSerial))
                    {
                        pnlMessage.SetError(Lang.noMachineSerialNumberEntered);
                        
                    }

                    else if (sMCSerial.Length > 13)
                    {
                        pnlMessage.SetError(Lang.noMachineSerialNumberCantBeLonger + " 13 " + Lang.chars);

                    }
                    else if (long.TryParse(sMCSerial , out long number) == false)
                    {
                        pnlMessage.SetError(Lang.serialNumberHasToBeNumber);
                    }
                    else
                    {
                        AddOptionSetToKeyFunction(optionSetNr, sMCSerial);                    
                    }
                }
            }

            // Whatever branch ran, all buttons are cleared. Reset and Read are then enabled, and
            // Add only while a key is present. This replaces any enabling done in the branches
            // above or in AddOptionSetToKeyFunction.
            disableButtons();

            Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnReset.IsEnabled = true));
            Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnRead.IsEnabled = true));
            if (WibuKeyHandler.HasActiveKey1())
                Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnAdd.IsEnabled = true));
                
        });

        Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Sends the active key's serial, the set id and the machine serial to the server. Only a
    /// successful answer with blank text leads on to the burn and the read-back; any non-blank
    /// answer text counts as failure and shows the add error.
    /// </summary>
    private async void AddOptionSetToKeyFunction(string optionSetNr, String sMCSerial)
    {
        WibuKeyConnected activeKey = WibuKeyHandler.GetActiveKey1();
        string serialNumber = activeKey.SerialText;
        pnlMessage.Reset();
        RequestConnectorFunctionResponse<String> response = RestConnectorFunctions.GetAddOptionSetToKey(serialNumber, optionSetNr, sMCSerial);
        if (response.Success && String.IsNullOrWhiteSpace(response.ResponseObject))
        {
            // The burn runs before the re-read, so the panel then shows the key contents after the
            // update; a failed burn keeps its error messages and is not reported as added.
            if (BurnOrReburnKey(false, true))
            {
                ReadKey();
                // Written after ReadKey so these messages come after the ones ReadKey adds.
                pnlMessage.SetWarning(Lang.optionSetAddedSuccessfully);
                pnlMessage.SetInfo(Lang.saveToRemoveKey);
            }
        }
        else
        {
            pnlMessage.SetError(Lang.errorAddingOptionSet);
        }
    }

    /// <summary>
    /// Runs the burn for the present key without a new add request, with reburn wording and with
    /// the key comparison included.
    /// </summary>
    private async void Reburn_Click(object sender, RoutedEventArgs e)
    {
        Mouse.OverrideCursor = Cursors.Wait;
             
        await Task.Run(() =>
        {
            disableButtons();
            pnlMessage.Reset();
            BurnOrReburnKey(true, false);
        });

        Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Loads the key, checks its content with the server and shows its data. Add is enabled only
    /// when the key type matches the option set's key type. If loading fails, no key is present, or
    /// the content check returns no info or an error, the panel stays cleared and only Reset gets
    /// enabled at the end.
    /// </summary>
    private void ReadKey()
    {
        // Cleared first so a failed read never leaves an earlier key's data on screen.
        Application.Current.Dispatcher.Invoke((Action)(() => keyInfoPanel.ResetKeyDataFromPanel()));

        var response = WibuKeyHandler.Load(1); 
        // A null result from Load is treated as success, and an active key must also be present.
        if (WibuKeyHandler.TryGetActiveKey1(out var activeKey))
        {
            if (response == null)
            {
                WibuKeyInfo wibuKeyInfo = RestConnectorFunctions.EvaluateKeyContent(activeKey.ContextData).ResponseObject?.WibuKeyInfo;
                if (wibuKeyInfo != null && wibuKeyInfo.Error == null)
                {
                    RestConnectorFunctions.GetCompareKey(activeKey, wibuKeyInfo);
                    var keyDataResponse = RestConnectorFunctions.GetKeyData(activeKey);
                    Application.Current.Dispatcher.Invoke((Action)(() => keyInfoPanel.LoadKeyDataToPanel(activeKey, keyDataResponse.ResponseObject)));
                    
                    var keyTypeResponse = RestConnectorFunctions.GetKeyType(activeKey);
                    // Maps the key type to an int: -1 when no response came back, -2 when the
                    // response has no type id, otherwise the id itself.
                    var keyTypeId = keyTypeResponse == null
                        ? -1
                        : (keyTypeResponse.ResponseObject?.KeyTypeId == null
                            ? -2
                            : keyTypeResponse.ResponseObject.KeyTypeId.Value);

                    var selectedOptionSet = optionSetInfoPanel.GetOptionSet();
                    // 0 stands for no selected set or a set without a key type, so it matches only
                    // a key whose type id is 0.
                    var selectedKeyTypeId = 0;
                    
                    if (selectedOptionSet == null || selectedOptionSet.KeyType == null)
                    {
                        selectedKeyTypeId = 0;
                    }
                    else
                    {
                        selectedKeyTypeId = selectedOptionSet.KeyType.FldKetId;
                    }

                    // Example: key type 5 with a set of key type 5 passes. A key without a type id
                    // (-2) passes for any set. Key type 5 against a set without a key type (0)
                    // fails, and so does -1 unless the set's type id is -1.
                    if ((keyTypeId == selectedKeyTypeId) || (keyTypeId == -2))
                    {
                        // The machine serial field stays visible only when the set's key type id
                        // is 10.
                        if (selectedKeyTypeId != 10)
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() => keyInfoPanel.HideMcSerialNo()));
                        }

                        Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnDisplay.IsEnabled = false));
                        Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnAdd.IsEnabled = true));
                        Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnRead.IsEnabled = true));

                        pnlMessage.SetInfo(Lang.addOptionToKeyOrRead);

                        // Options already on the key are fetched only to build a warning; Add is
                        // already enabled at this point and the result does not change that.
                        var optionsByKey = RestConnectorFunctions.GetOptionsByKey(activeKey, true);
                        if (optionsByKey.Success)
                        {
                            if (optionsByKey.ResponseObject?.Options is { Count: > 0 })
                            {
                                var txt = "";
                                // The already-on-key warning is built only for a known key type
                                // without predefined options; otherwise txt stays empty and no
                                // warning is shown.
                                if (selectedOptionSet?.KeyType?.FldKetHasPredefinedOptions == false)
                                {
                                    // Collects the names of the set's options whose Id also
                                    // appears on the key, in the set's order and joined by ", ".
                                    // Set options A (3) and B (7) with key options 7 and 3 give
                                    // "A, B".
                                    foreach (var optionBasic in optionSetInfoPanel.GetOptions())
                                    {
                                        foreach (var op in optionsByKey.ResponseObject.Options)
                                        {
                                            if (optionBasic.Id == op.Id)
                                            {
                                                if (!String.IsNullOrWhiteSpace(txt))
                                                    txt += ", ";
                                                txt += optionBasic.Name;
                                            }
                                        }
                                    }
                                }
                                if (!string.IsNullOrWhiteSpace(txt))
                                {
                                    pnlMessage.SetWarning(Lang.theOptions + " " + txt + " " + Lang.alreadyOnKey);
                                }
                            }
                        }
                    }
                    else
                    {
                        // On a type mismatch only Read stays usable (Reset follows below); the
                        // refused attempt is logged and all messages are replaced by one error.
                        Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnDisplay.IsEnabled = false));
                        Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnAdd.IsEnabled = false));
                        Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnRead.IsEnabled = true));

                        RestConnectorFunctions.WriteLog(RestConnectorFunctions.CnSystem,
                            $"WARNING: Adding option set: {selectedOptionSet.FldOpsId} to the Key: {WibuKeyHandler.GetActiveKey1().SerialText} not allowed!");

                        pnlMessage.Reset();
                        pnlMessage.SetError(Lang.emptyKeyOrSameMCFamily);
                    }
                        
                }
                    

            }

        }
          
        // Reset is enabled on every path, so the user can always start over after a read.
        Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnReset.IsEnabled = true));
        
    }

    /// <summary>
    /// The reburn flag picks the wording of the messages; afterAddOptionSet skips the key
    /// comparison that the add request made unnecessary. Returns true when the key is still
    /// connected and every step succeeded.
    /// </summary>
    private bool BurnOrReburnKey(bool reburn, bool afterAddOptionSet)
    {
       
        // The start messages are written before any key access, so they show while the burn runs.
        if (reburn)
        {
            pnlMessage.SetWarning(Lang.startReburningKey);

        }
        else
        {
            pnlMessage.SetWarning(Lang.startBurningKey);
        }

        pnlMessage.SetInfo(Lang.doNotRemoveKey);

        // Reloads the key and compares its serial. A null result means no error; each later step
        // stores its error text in this same variable, so it ends as null or as the first error
        // hit.
        var response = WibuKeyHandler.LoadAndCompareSerial(1);
        if (WibuKeyHandler.TryGetActiveKey1(out var activeKey))
        {
            if (response == null)
            {
                // A missing server answer becomes an error object carrying the key-API load
                // message, so a failed call is reported rather than passed over.
                WibuKeyInfo wibuKeyInfo = RestConnectorFunctions.EvaluateKeyContent(activeKey.ContextData).ResponseObject?.WibuKeyInfo ?? new WibuKeyInfo { Error = Lang.errorLoadingKeyApi };
                if (wibuKeyInfo.Error == null)
                {
                    if (!afterAddOptionSet)
                        RestConnectorFunctions.GetCompareKey(activeKey, wibuKeyInfo);

                    WibuKeyReburnObject wibuKeyReburnObject = RestConnectorFunctions.CalculateKeyUpdate(activeKey.SerialText).ResponseObject?.WibuKeyReburnObject ?? new WibuKeyReburnObject { Error = Lang.errorLoadingKeyApi };
                    if (String.IsNullOrWhiteSpace(wibuKeyReburnObject.Error))
                    {
                        // The update blocks are decoded from Base64 before they can be written to
                        // the key.
                        wibuKeyReburnObject.ConvertRemoteUpdatesFromBase64();
                        
                        // Writes updates 1, 2 and 3 in order. Each runs only if the previous one
                        // returned null, so the first failure stops the chain and its text is
                        // reported.
                        response = WibuKeyUtil.Update_Key(wibuKeyReburnObject.RemoteUpdate1, 1);
                        if (response == null)
                            response = WibuKeyUtil.Update_Key(wibuKeyReburnObject.RemoteUpdate2, 1);
                        if (response == null)
                            response = WibuKeyUtil.Update_Key(wibuKeyReburnObject.RemoteUpdate3, 1);
                    }
                    else
                    {
                        response = wibuKeyReburnObject.Error;
                    }
                }
                else
                {
                    response = wibuKeyInfo.Error;
                }
                    
            }
                
        }

        // A key that is gone after the burn takes precedence over any result: the key data is
        // cleared and the stored response is shown as the error.
        if (!WibuKeyHandler.HasActiveKey1())
        {
            Application.Current.Dispatcher.Invoke((Action)(() => keyInfoPanel.ResetKeyDataFromPanel()));
            pnlMessage.Reset();
            pnlMessage.SetError(response);
        }
        else if (response != null)
        {
            // With the key still present, a non-null response is shown as an error, together with
            // a hint to run a reburn.
            pnlMessage.Reset();
            if (reburn)
            {
                pnlMessage.SetWarning(Lang.keyReburningError);
            }
            else
            {
                pnlMessage.SetWarning(Lang.keyBurningError);
            }
            pnlMessage.SetInfo(Lang.executeReburn);
            pnlMessage.SetError(response);
        }
        else
        {
            // The success wording depends on reburn; a burn after an add reports the set as added.
            if (reburn)
            {
                pnlMessage.SetWarning(Lang.keySuccessfullyReburned);

            }
            else
            {
                pnlMessage.SetWarning(Lang.optionSetAddedSuccessfully);
            }
           
            pnlMessage.SetInfo(Lang.saveToRemoveKey);
                
        }

        // Reburn is enabled only here, after a burn attempt with the key still attached; Add and
        // Reburn stay off when the key is gone.
        Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnReset.IsEnabled = true));
        Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnRead.IsEnabled = true));
        if (WibuKeyHandler.HasActiveKey1())
        {
            Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnAdd.IsEnabled = true));
            Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnReburn.IsEnabled = true));
        }
        // HasActiveKey1 is asked again, so a key removed after the messages were written still
        // makes the result false.
        return WibuKeyHandler.HasActiveKey1() && response == null;
    }

    /// <summary>
    /// Turns every button off through the dispatcher, so it works both on the UI thread and inside
    /// the Task.Run bodies that call it.
    /// </summary>
    private void disableButtons()
    {
        Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnReset.IsEnabled = false));
        Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnDisplay.IsEnabled = false));
        Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnAdd.IsEnabled = false));
        Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnRead.IsEnabled = false));
        Application.Current.Dispatcher.Invoke((Func<bool>)(() => BtnReburn.IsEnabled = false));
    }
}

/*
 * A WPF control that reads two connected keys, compares each with the server's records, moves
 * selected options from one key to the other, and burns the resulting updates onto the keys. Each
 * button handler shows a wait cursor, disables all buttons and runs its work on a thread-pool
 * thread through Task.Run. That work changes controls only through
 * Application.Current.Dispatcher.Invoke. ReadKeys decides which buttons to enable again from what
 * it finds. The move handlers call BurnOrReburnKeys and then ReadKeys. The isMovingOptions field
 * tells BurnOrReburnKey whether the calling handler will re-enable the buttons itself.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorviVia.aspects;
using LorviVia.resources;
using LorviVia.utils;
using LorviVia.wibuKeyUtils;
using OpmDataObjects.Responses;
using OpmDataObjects.SharedObjects;

namespace LorviVia.gui
{
    [LoggingAspect]
    public partial class MoveOptions : UserControl
    {
        /// <summary>
        /// Status panel used by every operation; each step calls Reset before writing its own
        /// warning, info or error lines.
        /// </summary>
        private MessagePanel pnlMessage;
        /// <summary>
        /// Display panel for the first connected key; its selected option IDs are the source list
        /// when moving to key 2.
        /// </summary>
        private KeyInfoPanel keyInfoPanel1;
        private KeyInfoPanel keyInfoPanel2;
        /// <summary>
        /// True only while a move handler is running. BurnOrReburnKey checks it so it does not
        /// re-enable BtnRead in the middle of a move, because the move handler re-enables its
        /// buttons itself once the move ends.
        /// </summary>
        private bool isMovingOptions;

        /// <summary>
        /// Builds the message panel and the two key panels in code and adds them to the XAML
        /// containers, then prompts the user to connect the keys and read them.
        /// </summary>
        public MoveOptions()
        {
            InitializeComponent();
            pnlMessage = new MessagePanel();
            PnlMessages.Children.Add(pnlMessage);
            pnlMessage.SetInfo(Lang.connectKeysAndRead);
            keyInfoPanel1 = new KeyInfoPanel(Lang.connectedKey1, true, false);
            PnlKeyInfo1.Children.Add(keyInfoPanel1);
            keyInfoPanel2 = new KeyInfoPanel(Lang.connectedKey2, true, false);
            PnlKeyInfo2.Children.Add(keyInfoPanel2);
        }

        /// <summary>
        /// Read keys action.
        /// </summary>
        private async void Read_Click(object sender, RoutedEventArgs e)
        {
            // The cursor is set and cleared on the UI thread; after the await, execution resumes
            // on the WPF synchronization context, so clearing it there is valid.
            Mouse.OverrideCursor = Cursors.Wait;
            await Task.Run(() =>
            {
                // All buttons go disabled first, and ReadKeys later turns back on only those that
                // fit the result of the read.
                disableButtons();
                pnlMessage.Reset();
                resetPanels();
                ReadKeys();
            });
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Reburn keys action.
        /// </summary>
        private async void Reburn_Click(object sender, RoutedEventArgs e)
        {
            // A reburn does not read the keys again afterwards. BurnOrReburnKey re-enables only
            // BtnRead, because isMovingOptions is false here, so the reburn and move buttons stay
            // off until the next read.
            Mouse.OverrideCursor = Cursors.Wait;
            await Task.Run(() =>
            {
                disableButtons();
                pnlMessage.Reset();
                BurnOrReburnKeys(true);
            });
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Move to key two action.
        /// </summary>
        private async void MoveTo2_Click(object sender, RoutedEventArgs e)
        {
            isMovingOptions = true;
            Mouse.OverrideCursor = Cursors.Wait;
            // The selection is taken on the UI thread before Task.Run, because the panel is a UI
            // element and cannot be queried from the worker thread.
            List<int> optionIds = keyInfoPanel1.GetSelectedOptionIds();

            // Declared outside the lambda so the ErrorAction closure below can read ErrorMessage
            // from the same response object.
            RequestConnectorFunctionResponse<MoveOptionsResponse> moveOptionsFunctionResponse = null;
            await Task.Run(() =>
            {
                disableButtons();
                pnlMessage.Reset();
                if (optionIds.Count > 0)
                {
                    pnlMessage.SetWarning(Lang.moveOptionsToKey2);
                    pnlMessage.SetInfo(Lang.doNotRemoveKey);
                    // Key 1's serial is passed as the source and key 2's as the target, together
                    // with the selected option IDs.
                    moveOptionsFunctionResponse = RestConnectorFunctions.GetMoveOptions(WibuKeyHandler.GetActiveKey1().SerialText, WibuKeyHandler.GetActiveKey2().SerialText, 0, optionIds);
                    // When the call succeeds, both keys are burned with reburn set to false, which
                    // gives the "options added" messages. ReadKeys then refreshes both panels and
                    // the status.
                    moveOptionsFunctionResponse.SuccessAction = (response) =>
                    {
                        if (response.Success)
                        {
                            BurnOrReburnKeys(false);
                            ReadKeys();
                        }
                    };
                    moveOptionsFunctionResponse.ErrorAction = c => pnlMessage.SetError(moveOptionsFunctionResponse.ErrorMessage);
                    moveOptionsFunctionResponse.Process();
                } else
                {
                    pnlMessage.SetError(Lang.noSelectedOptions);
                }
                // These three buttons are enabled after the task on both the success and the
                // failure path, whatever ReadKeys enabled or left off; BtnReburn is not touched
                // here.
                Application.Current.Dispatcher.Invoke(() => BtnRead.IsEnabled = true);
                Application.Current.Dispatcher.Invoke(() => BtnMoveTo2.IsEnabled = true);
                Application.Current.Dispatcher.Invoke(() => BtnMoveTo1.IsEnabled = true);
            });
            Mouse.OverrideCursor = null;
            // Cleared only after the worker has finished, so every BurnOrReburnKey call made
            // during the move saw the flag set.
            isMovingOptions = false;
        }

        /// <summary>
        /// Move to key one action.
        /// </summary>
        private async void MoveTo1_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as MoveTo2_Click, with key 2's panel supplying the selection.
            isMovingOptions = true;
            Mouse.OverrideCursor = Cursors.Wait;
            List<int> optionIds = keyInfoPanel2.GetSelectedOptionIds();
            await Task.Run(() =>
            {
                disableButtons();
                pnlMessage.Reset();
                if (optionIds.Count > 0)
                {
                    pnlMessage.SetWarning(Lang.moveOptionsToKey1);
                    pnlMessage.SetInfo(Lang.doNotRemoveKey);
                    // This is the mirror of MoveTo2_Click, so key 2 is the source and key 1 is the
                    // target. Only when the server reports success are both keys burned from its
                    // new state and read again.
                    var moveOptionsFunctionResponse = RestConnectorFunctions.GetMoveOptions(WibuKeyHandler.GetActiveKey2().SerialText, WibuKeyHandler.GetActiveKey1().SerialText, 0, optionIds);
                    moveOptionsFunctionResponse.SuccessAction = (response) =>
                    {
                        if (response.Success)
                        {
                            BurnOrReburnKeys(false);
                            ReadKeys();
                        }
                    };
                    moveOptionsFunctionResponse.ErrorAction = c => pnlMessage.SetError(moveOptionsFunctionResponse.ErrorMessage);
                    moveOptionsFunctionResponse.Process();
                }
                else
                {
                    pnlMessage.SetError(Lang.noSelectedOptions);
                }
                Application.Current.Dispatcher.Invoke(() => BtnRead.IsEnabled = true);
                Application.Current.Dispatcher.Invoke(() => BtnMoveTo2.IsEnabled = true);
                Application.Current.Dispatcher.Invoke(() => BtnMoveTo1.IsEnabled = true);
            });
            Mouse.OverrideCursor = null;
            isMovingOptions = false;
        }

        /// <summary>
        /// Reads both keys.
        /// </summary>
        private void ReadKeys()
        {
            // Both panels are cleared first, so a key that is not found or that fails leaves its
            // panel empty instead of showing stale data.
            Application.Current.Dispatcher.Invoke(() => keyInfoPanel1.ResetKeyDataFromPanel());
            Application.Current.Dispatcher.Invoke(() => keyInfoPanel2.ResetKeyDataFromPanel());
            pnlMessage.SetInfo(Lang.startReadingKeys);
            // A non-null return is an error message; it stops either key from being evaluated and
            // is reported at the end.
            string error = WibuKeyHandler.Load(2);
            // Stay null for a key that is absent or was not evaluated; a null never equals 1 in
            // the master check below.
            int? masterKey1 = null, masterKey2 = null;
            bool differenceBetweenKeysAndDatabase = false;
            // 1. Key
            if (WibuKeyHandler.TryGetActiveKey1(out WibuKeyConnected activeKey1) && error == null)
            {
                // A missing response object is turned into an info object that carries the API
                // error text, so the error branch handles it.
                WibuKeyInfo wibuKeyInfo = RestConnectorFunctions.EvaluateKeyContent(activeKey1.ContextData).ResponseObject?.WibuKeyInfo ?? new WibuKeyInfo { Error = Lang.errorLoadingKeyApi };
                if (wibuKeyInfo.Error == null)
                {
                    RequestConnectorFunctionResponse<CompareKeyResponse> compareKeyResponseFunctionResponse = RestConnectorFunctions.GetCompareKey(activeKey1, wibuKeyInfo);
                    // A failed comparison is not treated as an error. Only a successful comparison
                    // that reports a group level, extra options or missing options marks the keys
                    // as differing.
                    if (compareKeyResponseFunctionResponse.Success)
                    {
                        if (compareKeyResponseFunctionResponse.ResponseObject?.KeyData != null &&
                            (compareKeyResponseFunctionResponse.ResponseObject.KeyData.GroupLevelId != null ||
                             compareKeyResponseFunctionResponse.ResponseObject.KeyData.OptionsAdditionalInDb != null ||
                             compareKeyResponseFunctionResponse.ResponseObject.KeyData.OptionsMissingFromDb != null))
                        {
                            pnlMessage.SetWarning(Lang.differencesBetweenKeyAndDatabase);
                            pnlMessage.SetInfo(Lang.reburnToActualizeKey);
                            differenceBetweenKeysAndDatabase = true;
                        }
                    }
                    // The master value is recorded and the panel is filled even when differences
                    // were found.
                    masterKey1 = wibuKeyInfo.Master;
                    RequestConnectorFunctionResponse<GetKeyDataResponse> keyDataResponse = RestConnectorFunctions.GetKeyData(activeKey1);
                    Application.Current.Dispatcher.Invoke(() => keyInfoPanel1.LoadKeyDataToPanel(activeKey1, keyDataResponse.ResponseObject));
                }
                else
                {
                    error = wibuKeyInfo.Error;
                }
            }
            // 2. Key
            if (WibuKeyHandler.TryGetActiveKey2(out WibuKeyConnected activeKey2) && error == null)
            {
                WibuKeyInfo wibuKeyInfo = RestConnectorFunctions.EvaluateKeyContent(activeKey2.ContextData).ResponseObject?.WibuKeyInfo ?? new WibuKeyInfo { Error = Lang.errorLoadingKeyApi };
                if (wibuKeyInfo.Error == null)
                {
                    RequestConnectorFunctionResponse<CompareKeyResponse> compareKeyResponseFunctionResponse = RestConnectorFunctions.GetCompareKey(activeKey2, wibuKeyInfo);
                    if (compareKeyResponseFunctionResponse.Success)
                    {
                        if (compareKeyResponseFunctionResponse.ResponseObject?.KeyData != null &&
                               (compareKeyResponseFunctionResponse.ResponseObject.KeyData.GroupLevelId != null ||
                                compareKeyResponseFunctionResponse.ResponseObject.KeyData.OptionsAdditionalInDb != null ||
                                compareKeyResponseFunctionResponse.ResponseObject.KeyData.OptionsMissingFromDb != null))
                        {
                            pnlMessage.SetWarning(Lang.differencesBetweenKeyAndDatabase);
                            pnlMessage.SetInfo(Lang.reburnToActualizeKey);
                            differenceBetweenKeysAndDatabase = true;
                        }
                    }
                    masterKey2 = wibuKeyInfo.Master;
                    RequestConnectorFunctionResponse <GetKeyDataResponse> keyDataResponse = RestConnectorFunctions.GetKeyData(activeKey2);
                    Application.Current.Dispatcher.Invoke(() => keyInfoPanel2.LoadKeyDataToPanel(activeKey2, keyDataResponse.ResponseObject));
                }
                else
                {
                    error = wibuKeyInfo.Error;
                }
            }
            // An error takes priority over differences: only Read comes back, so the user can
            // reconnect and read again.
            if (error != null)
            {
                pnlMessage.Reset();
                pnlMessage.SetError(error);
                Application.Current.Dispatcher.Invoke(() => BtnRead.IsEnabled = true);
                return;
            }
            else if (differenceBetweenKeysAndDatabase)
            {
                pnlMessage.Reset();
                pnlMessage.SetWarning(Lang.differencesBetweenKeysAndDatabase);
                pnlMessage.SetInfo(Lang.executeReburn);
                Application.Current.Dispatcher.Invoke(() => BtnReburn.IsEnabled = true);
                Application.Current.Dispatcher.Invoke(() => BtnRead.IsEnabled = true);
                return;
            }

            pnlMessage.Reset();
            // The null-conditional operators turn a missing response into a null type, which the
            // second branch below reports as an empty key.
            int? keyType1 = RestConnectorFunctions.GetKeyType(activeKey1)?.ResponseObject?.KeyTypeId;
            int? keyType2 = RestConnectorFunctions.GetKeyType(activeKey2)?.ResponseObject?.KeyTypeId;
            // Checks run in order and only the last one enables moving. Example: masters null and
            // 0, types 5 and 5 enable both move buttons; types 3 and 4 show the key-type warning
            // instead.
            if (masterKey1 == 1 || masterKey2 == 1)
            {
                pnlMessage.SetWarning(Lang.atLeastOneKeyIsNoCustomer);
                pnlMessage.SetInfo(Lang.connectTwoCustomerKeys);
            }
            else if (keyType1 == null || keyType2 == null)
            {
                pnlMessage.SetWarning(Lang.atLeastOneKeyIsEmpty);
                pnlMessage.SetInfo(Lang.connectTwoCustomerKeys);
            }
            else if(!keyType1.Equals(keyType2))
            {
                pnlMessage.SetWarning(Lang.differentKeyTypeKeys);
                pnlMessage.SetInfo(Lang.connectTwoCustomerKeys);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() => BtnMoveTo2.IsEnabled = true);
                Application.Current.Dispatcher.Invoke(() => BtnMoveTo1.IsEnabled = true);
                pnlMessage.SetInfo(Lang.selectOptionsAndMove);
            }

            // Read is enabled again on every path out of this method.
            Application.Current.Dispatcher.Invoke(() => BtnRead.IsEnabled = true);
        }

        private void BurnOrReburnKeys(bool reburn)
        {
            // The load result is passed to both keys, so an error here makes each key report it
            // without being updated.
            string error = WibuKeyHandler.LoadAndCompareSerial(2);
            // Key 2 is burned only if key 1 returned success, so a failure on key 1 leaves key 2
            // untouched.
            if (BurnOrReburnKey(WibuKeyHandler.GetActiveKey1(), error, reburn, 1))
            {
                BurnOrReburnKey(WibuKeyHandler.GetActiveKey2(), error, reburn, 2);
            }
        }

        /// <summary>
        /// Returns true only when the key is present and every step finished without an error; nKey
        /// (1 or 2) chooses which connected key Update_Key writes to.
        /// </summary>
        private bool BurnOrReburnKey(WibuKeyConnected wibuKey, string error, bool reburn, int nKey)
        {
            if (reburn)
            {
                pnlMessage.SetWarning(Lang.startReburningKey);
            }
            else
            {
                pnlMessage.SetWarning(Lang.startBurningKey);
            }
            pnlMessage.SetInfo(Lang.doNotRemoveKey);
            // The server steps run only for a present key and a load without errors; otherwise the
            // incoming error, or null, goes straight to the reporting below.
            if (wibuKey != null && error == null)
            {
                // Prerequisites for burning or reburning key.
                WibuKeyInfo wibuKeyInfo = RestConnectorFunctions.EvaluateKeyContent(wibuKey.ContextData).ResponseObject?.WibuKeyInfo ?? new WibuKeyInfo { Error = Lang.errorLoadingKeyApi };
                if (wibuKeyInfo.Error == null)
                {
                    // Asks the server for the update data for this serial; as above, a missing
                    // response becomes an object carrying the API error.
                    WibuKeyReburnObject wibuKeyReburnObject = RestConnectorFunctions.CalculateKeyUpdate(wibuKey.SerialText).ResponseObject?.WibuKeyReburnObject ?? new WibuKeyReburnObject { Error = Lang.errorLoadingKeyApi };
                    if (string.IsNullOrEmpty(wibuKeyReburnObject.Error))
                    {
                        // The three remote updates are decoded from Base64 before they are
                        // written, then applied in a fixed order. Writing stops at the first one
                        // that returns an error, so a failure on update 2 skips update 3.
                        wibuKeyReburnObject.ConvertRemoteUpdatesFromBase64();
                        error = WibuKeyUtil.Update_Key(wibuKeyReburnObject.RemoteUpdate1, nKey);
                        if (error == null)
                        {
                            error = WibuKeyUtil.Update_Key(wibuKeyReburnObject.RemoteUpdate2, nKey);
                        }
                        if (error == null)
                        {
                            error = WibuKeyUtil.Update_Key(wibuKeyReburnObject.RemoteUpdate3, nKey);
                        }
                    }
                    else
                    {
                        error = wibuKeyReburnObject.Error;
                    }
                }
                else
                {
                    error = wibuKeyInfo.Error;
                }
            }
            // With no key connected, both panels are cleared, since the previous key data no
            // longer matches any present key.
            if(wibuKey == null)
            {
                Application.Current.Dispatcher.Invoke(() => keyInfoPanel1.ResetKeyDataFromPanel());
                Application.Current.Dispatcher.Invoke(() => keyInfoPanel2.ResetKeyDataFromPanel());
                pnlMessage.Reset();
                pnlMessage.SetError(error);
            }
            else if (error != null)
            {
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
                pnlMessage.SetError(error);
            }
            else
            {
                if (reburn)
                {
                    pnlMessage.SetWarning(Lang.keySuccessfullyReburned);
                }
                else
                {
                    pnlMessage.SetWarning(Lang.optionsSuccessfullyAdded);
                }
                pnlMessage.SetInfo(Lang.saveToRemoveKey);
            }
            // During a move the handler re-enables Read itself after ReadKeys, so it is skipped
            // here.
            if (!isMovingOptions)
            {
                Application.Current.Dispatcher.Invoke(() => BtnRead.IsEnabled = true);
            }
            return wibuKey != null && error == null;
        }

        /// <summary>
        /// Clears both key panels on the UI thread; used by Read before the keys are reloaded.
        /// </summary>
        private void resetPanels()
        {
            Application.Current.Dispatcher.Invoke(() => keyInfoPanel1.ResetKeyDataFromPanel());
            Application.Current.Dispatcher.Invoke(() => keyInfoPanel2.ResetKeyDataFromPanel());
        }

        /// <summary>
        /// Turns off all four buttons, Reburn included; each operation decides afterwards which
        /// ones to enable again.
        /// </summary>
        private void disableButtons()
        {
            Application.Current.Dispatcher.Invoke(() => BtnRead.IsEnabled = false);
            Application.Current.Dispatcher.Invoke(() => BtnReburn.IsEnabled = false);
            Application.Current.Dispatcher.Invoke(() => BtnMoveTo2.IsEnabled = false);
            Application.Current.Dispatcher.Invoke(() => BtnMoveTo1.IsEnabled = false);
        }
    }
}

/*
 * Shows the data of a connected key in read-only fields and lists the options fetched for it, so
 * callers can read back the selected option ids and the Mc serial. A caller passes the connected
 * key and its key-data response to LoadKeyDataToPanel. That method first clears the panel, then
 * fills the fields and fetches the key's options over REST. Last, it reveals exactly one of the
 * expiry-date, expiry-counter or Mc serial rows. The key data and options are kept in fields, so
 * the getters return whatever the last load produced.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LorviVia.aspects;
using LorviVia.entities;
using LorviVia.utils;
using LorviVia.wibuKeyUtils;
using OpmDataObjects.Responses;
using OpmDataObjects.SharedObjects;

namespace LorviVia.gui
{
    [LoggingAspect]
    public partial class KeyInfoPanel : UserControl
    {
        /// <summary>
        /// Key data of the last load; ResetKeyDataFromPanel alone leaves it as is, and it becomes
        /// null only when a load receives no key data.
        /// </summary>
        private GetKeyDataResponse.KeyDataObject? keyData;
        private List<Option>? options;
        /// <summary>
        /// Together with an empty Mc serial, this decides whether the Mc serial box becomes
        /// editable in LoadKeyDataToPanel.
        /// </summary>
        private bool fromAddOptionSet;
        public KeyInfoPanel(
            string? connectedKeyText = null, 
            bool listIsEnabled = false,
            bool fromAddOptionSet = false)
		{
            InitializeComponent();
            if (connectedKeyText != null)
            {
                LblConnectedKey.Content = connectedKeyText;
            }

            // Multiple selection lets GetSelectedOptionIds return several ids; in single mode it
            // returns at most one.
            LstKeyOptions.SelectionMode = listIsEnabled == true ? SelectionMode.Multiple : SelectionMode.Single;

            this.fromAddOptionSet = fromAddOptionSet;
        }

        public void LoadKeyDataToPanel(WibuKeyConnected wibuKeyConnected, GetKeyDataResponse keyDataResponse)
        {
            // Clearing first collapses all three conditional rows and drops options from a
            // previous key, so only the row picked below ends up visible.
            ResetKeyDataFromPanel();
            if (keyDataResponse != null && keyDataResponse.KeyData != null)
            {
                keyData = keyDataResponse.KeyData;
                TxtSerialKey.Text = wibuKeyConnected.SerialText;
                TxtMcFamily.Text = keyData.McFamilyName;
                TxtKeyType.Text = keyData.KeyTypeName;
                TxtExpireDate.Text = keyData.ExpireDate == null ? "" : keyData.ExpireDate.ToString();
                // A null or zero counter shows 0; any other value is multiplied by 1500, so a
                // stored 2 shows 3000.
                TxtExpireCounter.Text = (keyData.ExpireCounter == null || keyData.ExpireCounter == 0) ? "0" : (keyData.ExpireCounter * 1500).ToString();
                TxtMcSerialNo.Text = keyData.McSerialNo;
                TxtCustomer.Text = keyData.UserName;

                List<OptionListItem> listToAdd = new List<OptionListItem>();
                // If the call fails or returns no option list, the list box gets an empty list and
                // options stays null from the reset.
                RequestConnectorFunctionResponse<GetOptionsByKeyResponse> getOptionsByKeyResponse = RestConnectorFunctions.GetOptionsByKey(wibuKeyConnected, true);

                if (getOptionsByKeyResponse.Success)
                {
                    if (getOptionsByKeyResponse.ResponseObject?.Options != null)
                    {
                        options = getOptionsByKeyResponse.ResponseObject.Options;

                        foreach (Option option in options)
                        {
                            listToAdd.Add(new OptionListItem {
                                OptionId = option.Id,
                                DisplayName = option.Nr + " " + (option.Name != null ? option.Name.ToString() : "")
                            });
                        }
                    }
                }

                LstKeyOptions.ItemsSource = listToAdd;

                // Only one row is shown: an expiry date wins over a counter, and the Mc serial row
                // appears only when neither flag is true.
                if (keyData.HasExpDate == true)
                {
                    LblExpireDate.Visibility = Visibility.Visible;
                    TxtExpireDate.Visibility = Visibility.Visible;
                }
                else if (keyData.HasExpCounter == true)
                {
                    LblExpireCounter.Visibility = Visibility.Visible;
                    TxtExpireCounter.Visibility = Visibility.Visible;
                }
                else
                {
                    LblMcSerialNo.Visibility = Visibility.Visible;
                    TxtMcSerialNo.Visibility = Visibility.Visible;

                    //wenn es //aus dem AddOptionusercontrol kommt
                    TxtMcSerialNo.IsEnabled = string.IsNullOrWhiteSpace(keyData.McSerialNo) && fromAddOptionSet;
                }
            }
            else
            {
                keyData = null;
            }
        }

        public void ResetKeyDataFromPanel()
        {
            options = null;
            TxtSerialKey.Text = "";
            TxtMcFamily.Text = "";
            TxtKeyType.Text = "";
            TxtExpireDate.Text = "";
            TxtExpireCounter.Text = "";
            TxtMcSerialNo.Text = "";
            TxtCustomer.Text = "";
            LstKeyOptions.ItemsSource = new List<ListItem>();

            LblExpireDate.Visibility = Visibility.Collapsed;
            TxtExpireDate.Visibility = Visibility.Collapsed;
            LblExpireCounter.Visibility = Visibility.Collapsed;
            TxtExpireCounter.Visibility = Visibility.Collapsed;
            LblMcSerialNo.Visibility = Visibility.Collapsed;
            TxtMcSerialNo.Visibility = Visibility.Collapsed;
        }
        
        /// <summary>
        /// Each selected item is cast to OptionListItem, the type LoadKeyDataToPanel puts in the
        /// list; with nothing selected an empty list is returned.
        /// </summary>
        public List<int> GetSelectedOptionIds()
        {
            List<int> optionIds = new List<int>();

            foreach (OptionListItem optionListItem in LstKeyOptions.SelectedItems)
            {
                optionIds.Add(optionListItem.OptionId);
            }

            return optionIds;
        }

        public string GetSerialKey()
        {
            return TxtSerialKey.Text;
        }

        public GetKeyDataResponse.KeyDataObject? GetKeyData()
        {
            return keyData;
        }

        /// <summary>
        /// get options, that were selected during key reading
        /// </summary>
        public List<Option>? GetOptions()
        {
            // Holds all options fetched for the key in the last load; null after a reset or when
            // the fetch failed or returned none.
            return options;
        }
        
        /// <summary>
        /// get mc serial. due to different sources get it correctly...
        /// </summary>
        public string GetMcSerialNo()
        {           
            // For keys with expiry date or counter the serial row stays hidden, so the value is
            // taken from the key data instead of the text box, with null turned into "".
            if(keyData != null && (keyData.HasExpDate == true || keyData.HasExpCounter == true))
            {
                if(keyData.McSerialNo == null)
                {
                    return "";
                }

                return keyData.McSerialNo;
            }

            // In every other case the box is read, and it may hold a value typed in while it was
            // enabled.
            return TxtMcSerialNo.Text;
        }

        /// <summary>
        /// if mc serial field is visible
        /// </summary>
        public bool GetMcSerialIsVisible()
        {
            // IsVisible is also false when the panel itself or one of its ancestors is not shown,
            // unlike checking Visibility alone.
            return TxtMcSerialNo.IsVisible;
        }

        /// <summary>
        /// hide mc serial
        /// </summary>
        public void HideMcSerialNo()
        {
            // Overrides the row picked in LoadKeyDataToPanel; the next load resets the rows and
            // decides again.
            LblMcSerialNo.Visibility = Visibility.Collapsed;
            TxtMcSerialNo.Visibility = Visibility.Collapsed;
        }
	}
}

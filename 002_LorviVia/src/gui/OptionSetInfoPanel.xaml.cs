/*
 * Shows an option set and its options, looked up by the key typed into the panel. LoadData fetches
 * the option set first and fetches its options only if that succeeds. It then redraws the panel
 * through LoadDataToPanel, which always clears the panel with ResetOptionSetDataFromPanel before
 * filling it. The fetched set and options stay in fields, so callers can read them through
 * GetOptionSet and GetOptions. ResetOptionSet clears the fields, the key text and the panel.
 */
using LorviVia.aspects;
using LorviVia.entities;
using LorviVia.resources;
using LorviVia.utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LorviVia.gui;

[LoggingAspect]
public partial class OptionSetInfoPanel : UserControl
{
    /// <summary>
    /// Null until a lookup succeeds; a failed option set lookup sets it back to null.
    /// </summary>
    private OpmDataObjects.SharedObjects.OptionSet optionSet = null;

    /// <summary>
    /// Every assignment in this class stores a non-null list, so callers of GetOptions need no null
    /// check.
    /// </summary>
    private List<OpmDataObjects.SharedObjects.OptionBasic> options = new List<OpmDataObjects.SharedObjects.OptionBasic>();

    [LoggingAspect]
    public OptionSetInfoPanel()
    {
        InitializeComponent();
    }

    /// <summary>
    /// A blank key skips both requests and just redraws whatever was loaded before. A failed option
    /// set request clears both fields. A failed options request keeps the option set but leaves the
    /// option list empty.
    /// </summary>
    [LoggingAspect]
    public void LoadData()
    {
        if (!string.IsNullOrWhiteSpace(this.TxtOptionSetKey.Text))
        {
            var optionSetResponse = RestConnectorFunctions.GetOptionSet(this.TxtOptionSetKey.Text.Trim());
            if (optionSetResponse.Success && (optionSetResponse.ResponseObject?.OptionSet) != null)
            {
                this.optionSet = optionSetResponse.ResponseObject.OptionSet;

                var optionsResponse = RestConnectorFunctions.GetOptionsByOptionSet(this.TxtOptionSetKey.Text.Trim());
                if (optionsResponse.Success)
                {
                    if (optionsResponse.ResponseObject?.Options != null)
                    {
                        this.options = optionsResponse.ResponseObject.Options;
                    }
                    else
                    {
                        this.options = new List<OpmDataObjects.SharedObjects.OptionBasic>();
                    }
                }
                else
                {
                    this.options = new List<OpmDataObjects.SharedObjects.OptionBasic>();
                }
            }
            else
            {
                this.optionSet = null;
                this.options = new List<OpmDataObjects.SharedObjects.OptionBasic>();
            }
        }
        this.LoadDataToPanel();
    }

    [LoggingAspect]
    private void LoadDataToPanel()
    {
        // Clearing first lets only the fields that apply to this option set become visible again,
        // so nothing is left over from an earlier load.
        this.ResetOptionSetDataFromPanel();

        if (this.optionSet != null)
        {
            // The key box stays locked while an option set is shown; only a reset unlocks it.
            this.TxtOptionSetKey.IsEnabled = false;              

            if (this.optionSet.KeyType != null)
            {
                this.TxtMcFamily.Text = this.optionSet.KeyType.McFamily.FldMcfName;
                this.TxtKeyType.Text = this.optionSet.KeyType.FldKetName != null ? this.optionSet.KeyType.FldKetName : "";

                // When a key type has both an expiry date and an expiry counter, only the date row
                // is made visible.
                if (this.optionSet.KeyType.FldKetHasExpDate)
                {
                    this.LblExpireDate.Visibility = Visibility.Visible;
                    this.TxtExpireDate.Visibility = Visibility.Visible;
                }
                else if (this.optionSet.KeyType.FldKetHasExpCounter)
                {
                    this.LblExpireCounter.Visibility = Visibility.Visible;
                    this.TxtExpireCounter.Visibility = Visibility.Visible;
                }
                this.TxtExpireDate.Text = this.optionSet.FldOpsExpireDate == null ? "" : this.optionSet.FldOpsExpireDate.ToString();
                // A zero counter is shown as "0"; any other value is multiplied by 1500, so a
                // counter of 2 shows "3000".
                this.TxtExpireCounter.Text = this.optionSet.FldOpsExpireCounter == 0 ? "" + this.optionSet.FldOpsExpireCounter : "" + (this.optionSet.FldOpsExpireCounter* 1500);
            }
            this.TxtCustomer.Text = this.optionSet.FldUsrName;

            var optionListItems = new List<OptionListItem>();
            foreach (var option in this.options)
            {
                // Each entry reads as the number, a space, then the name, so option 5 with no name
                // shows as "5 ".
                optionListItems.Add(new OptionListItem { DisplayName = "" + option.Nr + " " + (option.Name != null ? option.Name.ToString() : "")});
            }

            this.LstKeyOptions.ItemsSource = optionListItems;
        }
    }

    [LoggingAspect]
    private void ResetOptionSetDataFromPanel()
    {
        this.TxtOptionSetKey.IsEnabled = true;

        this.TxtMcFamily.Text = "";
        this.TxtKeyType.Text = "";
        this.TxtExpireDate.Text = "";
        this.TxtExpireCounter.Text = "";
        this.TxtCustomer.Text = "";
        this.LstKeyOptions.ItemsSource = new List<ListItem>();

        this.LblExpireDate.Visibility = Visibility.Collapsed;
        this.TxtExpireDate.Visibility = Visibility.Collapsed;
        this.LblExpireCounter.Visibility = Visibility.Collapsed;
        this.TxtExpireCounter.Visibility = Visibility.Collapsed;
    }

    [LoggingAspect]
    public string GetOptionSetId()
    {
        return this.TxtOptionSetKey.Text.Trim();
    }

    [LoggingAspect]
    public OpmDataObjects.SharedObjects.OptionSet GetOptionSet()
    {
        return this.optionSet;
    }

    [LoggingAspect]
    public void ResetOptionSet()
    {
        this.optionSet = null;
        this.options = new List<OpmDataObjects.SharedObjects.OptionBasic>();
        this.TxtOptionSetKey.Text = "";
        this.ResetOptionSetDataFromPanel();
    }

    [LoggingAspect]
    public List<OpmDataObjects.SharedObjects.OptionBasic> GetOptions()
    {
        return this.options;
    }

}

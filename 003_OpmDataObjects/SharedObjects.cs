using System;
using System.Collections.Generic;
using System.Text;

namespace OpmDataObjects.SharedObjects
{
    public class Option
    {
        public int Id { get; set; }
        public int Nr { get; set; }
        public string Name { get; set; }
        public bool Visible { get; set; }
        public bool Default { get; set; }
    }

    public class OptionBasic
    {
        public int Id { get; set; }
        public int Nr { get; set; }
        public string Name { get; set; }
    }

    public class McFamily
    {
        public int FldMcfId { get; set; }
        public string FldMcfName { get; set; }
    }

    public class McType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int McFamilyId { get; set; }
    }

    public class KeyType
    {
        public int FldKetId { get; set; }
        public string FldKetName { get; set; }
        public bool FldKetHasExpDate { get; set; }
        public bool FldKetHasExpCounter { get; set; }
        public bool FldKetHasPredefinedOptions { get; set; }
        public McFamily McFamily { get; set; }
    }

    public class OptionSet
    {
        public string FldOpsId { get; set; }
        /// <summary>Serial of the key the set was burned to; null while the set is free.</summary>
        public string FldWbxId { get; set; }
        public string FldUsrName { get; set; }
        public DateTime? FldOpsExpireDate { get; set; }
        public int FldOpsExpireCounter { get; set; }
        public KeyType KeyType { get; set; }
    }

    /// <summary>
    /// Content of a key as the server read it from the key's context data.
    /// </summary>
    public class WibuKeyInfo
    {
        public int? MCFamily { get; set; }
        public int? GroupLevel { get; set; }
        public int? Count { get; set; }
        public DateTime? ExpireDate { get; set; }
        public int? Master { get; set; }
        public string Error { get; set; }
        /// <summary>User codes of the option slots 2..10, 24 option bits each.</summary>
        public int[] OptionCodes { get; set; }

        /// <summary>
        /// Option Nr n is bit (n-1)%24 of the option code (n-1)/24.
        /// </summary>
        public List<int> GetActiveOptionNr()
        {
            var optionNrs = new List<int>();
            for (int slot = 0; slot < (OptionCodes?.Length ?? 0); slot++)
                for (int bit = 0; bit < 24; bit++)
                    if ((OptionCodes[slot] & (1 << bit)) != 0)
                        optionNrs.Add(slot * 24 + bit + 1);
            return optionNrs;
        }
    }

    /// <summary>
    /// The three remote updates that bring a key to the server's state; they come base64 encoded.
    /// </summary>
    public class WibuKeyReburnObject
    {
        public string Error { get; set; }
        public string RemoteUpdate1 { get; set; }
        public string RemoteUpdate2 { get; set; }
        public string RemoteUpdate3 { get; set; }

        public void ConvertRemoteUpdatesFromBase64()
        {
            RemoteUpdate1 = FromBase64(RemoteUpdate1);
            RemoteUpdate2 = FromBase64(RemoteUpdate2);
            RemoteUpdate3 = FromBase64(RemoteUpdate3);
        }

        private static string FromBase64(string update)
            => update == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(update));
    }

    public class NewUser
    {
        public string FldUsrName { get; set; }
        public string Password { get; set; }
        public int? FldUgrId { get; set; }
        public bool FldUsrIsCustomer { get; set; }
    }

    public class User
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int? GroupId { get; set; }
    }

    public class UserGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>Ids of the forms (menu items) the group may open.</summary>
        public List<int> Forms { get; set; } = new List<int>();
    }

    public class LogCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class LogEntry
    {
        public DateTime Time { get; set; }
        public int Category { get; set; }
        public int? UserId { get; set; }
        public string Text { get; set; }
    }

    public class GetOptionSetListFilter
    {
    }
}

/*
 * Reply body types for the OPM server's calls, paired by name with the Request classes. Key data
 * sits in nested classes: one KeyDataObject in GetKeyDataResponse and another, unrelated one in
 * CompareKeyResponse, so code must qualify which one it means. Several replies have no properties
 * at all.
 */
using System;
using System.Collections.Generic;
using OpmDataObjects.SharedObjects;

namespace OpmDataObjects.Responses
{
    /// <summary>
    /// Forms has no initializer, unlike UserGroup.Forms, so it stays null when the reply omits it;
    /// check for null before comparing it with Menu values.
    /// </summary>
    public class GetUserGroupRightsByKeyResponse
    {
        /// <summary>Null when no user owns the key.</summary>
        public int? UserId { get; set; }
        public string UserName { get; set; }
        public List<int> Forms { get; set; }
    }

    public class GetOptionSetResponse { public OptionSet OptionSet { get; set; } }
    /// <summary>
    /// GetOptionsByOptionSetResponse lists OptionBasic (Id, Nr, Name), while
    /// GetOptionsByKeyResponse lists the full Option with Visible and Default.
    /// </summary>
    public class GetOptionsByOptionSetResponse { public List<OptionBasic> Options { get; set; } }
    public class GetOptionsByKeyResponse { public List<Option> Options { get; set; } }

    public class GetKeyDataResponse
    {
        /// <summary>Null when the server holds no content for the key.</summary>
        public KeyDataObject KeyData { get; set; }

        /// <summary>
        /// HasExpDate and HasExpCounter are bool? here, while KeyType's matching flags are plain
        /// bools, so test these with == true.
        /// </summary>
        public class KeyDataObject
        {
            public string McFamilyName { get; set; }
            public string KeyTypeName { get; set; }
            public DateTime? ExpireDate { get; set; }
            public int? ExpireCounter { get; set; }
            public string McSerialNo { get; set; }
            public string UserName { get; set; }
            public bool? HasExpDate { get; set; }
            public bool? HasExpCounter { get; set; }
        }
    }

    public class GetKeyTypeResponse { public int? KeyTypeId { get; set; } }

    public class CompareKeyResponse
    {
        /// <summary>Null when key and database agree.</summary>
        public KeyDataObject KeyData { get; set; }

        public class KeyDataObject
        {
            /// <summary>
            /// Nullable, so a reply may leave the group level out while still listing option
            /// differences.
            /// </summary>
            public int? GroupLevelId { get; set; }
            /// <summary>Option numbers the database holds and the key lacks.</summary>
            public List<int> OptionsAdditionalInDb { get; set; }
            /// <summary>Option numbers on the key that the database lacks.</summary>
            public List<int> OptionsMissingFromDb { get; set; }
        }
    }

    /// <summary>
    /// WibuKeyInfo.GetActiveOptionNr turns OptionCodes into option numbers: bit 3 of OptionCodes[1]
    /// gives 1*24+3+1 = 28, and a null OptionCodes gives an empty list.
    /// </summary>
    public class EvaluateKeyResponse { public WibuKeyInfo WibuKeyInfo { get; set; } }
    /// <summary>
    /// The three updates arrive base64 encoded. ConvertRemoteUpdatesFromBase64 decodes them in
    /// place as UTF-8, leaves null ones null and throws FormatException on text that is not base64.
    /// It should run only once per object, since a second pass would decode text that is already
    /// decoded.
    /// </summary>
    public class CalculateKeyUpdateResponse { public WibuKeyReburnObject WibuKeyReburnObject { get; set; } }
    /// <summary>
    /// A reply without Success reads as false, the default of a bool.
    /// </summary>
    public class MoveOptionsResponse { public bool Success { get; set; } }

    public class ReadLogResponse { public List<LogEntry> Logs { get; set; } }
    public class GetLogCategoriesResult { public List<LogCategory> LogCategories { get; set; } }
    /// <summary>
    /// UserId is a plain int here, not nullable as in GetUserGroupRightsByKeyResponse;
    /// SettingsUtil.SetUserId takes an int? and accepts it directly.
    /// </summary>
    public class LoginResponse
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
    }

    public class CreateUserResponse { public int UserId { get; set; } }
    public class GetUsersNonCustomerNonSystemResponse { public List<User> Users { get; set; } }
    public class GetUserGroupsResponse { public List<UserGroup> UserGroups { get; set; } }
    public class CreateUserGroupResponse { public int Id { get; set; } }
    /// <summary>
    /// These replies have no properties, so reading one yields only an empty instance; whether the
    /// call succeeded is all they convey.
    /// </summary>
    public class DeleteUserGroupResponse { }
    public class AddFormToUserGroupResponse { }
    public class RemoveFormsFromUserGroupResponse { }
    public class GetKeyContextResponse
    {
        /// <summary>The context text the key last reported; null for a key the server has not seen.</summary>
        public string RemoteContext { get; set; }
    }

    public class GetOptionSetsExtendedResponse { public List<OptionSet> OptionSets { get; set; } }
    public class GetMcFamiliesResponse { public List<McFamily> McFamilies { get; set; } }
    public class GetMachineTypesByMcFamilyResponse { public List<McType> McTypes { get; set; } }
    public class GetKeyTypesByMcFamilyResponse { public List<KeyType> KeyTypes { get; set; } }
    public class GetOptionsByMcFamilyResponse { public List<Option> Options { get; set; } }
    public class AddOptionsToOptionSetResponse { }
    public class RemoveOptionsFromOptionSetResponse { }
    public class ChangeMcTypeResponse { }
    public class AddOptionsToOptionsSetByKeyTypeResponse { }
    public class GetOptionSetListResponse { public List<OptionSet> OptionSets { get; set; } }
    public class UpdateOptionResponse { }
    public class AddMcTypeResponse { public int Id { get; set; } }
    public class UpdateMcTypeResponse { }
    public class DeleteMcTypeResponse { }
}

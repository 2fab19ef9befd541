/*
 * Request body types for the OPM server. Most are plain settable properties. The classes with a
 * constructor set every property from its arguments and have no parameterless constructor, so
 * callers must pass the values through that constructor. None of them carries the ApiKey, Version
 * or UserId headers named in OpmHeaderNames; the UserId that some bodies hold is a separate body
 * field.
 */
using System;
using System.Collections.Generic;
using OpmDataObjects.SharedObjects;

namespace OpmDataObjects.Requests
{
    /// <summary>
    /// LogCategory may be left null here, while Asc is a plain bool and is sent as false unless
    /// set.
    /// </summary>
    public class ReadLogRequest { public string UserName { get; set; } public int? LogCategory { get; set; } public bool Asc { get; set; } }
    /// <summary>
    /// LogCategory is a plain int here, so a request built without setting it sends 0 rather than
    /// nothing.
    /// </summary>
    public class WriteLogRequest { public int LogCategory { get; set; } public string LogText { get; set; } }

    /// <summary>
    /// The only constructor sets both fields; LoginResponse answers with the user's id and name.
    /// </summary>
    public class LoginRequest
    {
        public LoginRequest(string username, string password) { Username = username; Password = password; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Carries one key string. GetUserGroupRightsByKeyResponse returns the owner's id, name and
    /// form ids, with UserId null when no user owns the key.
    /// </summary>
    public class GetUserGroupRightsByKeyRequest
    {
        public GetUserGroupRightsByKeyRequest(string wibuKey) { WibuKey = wibuKey; }
        public string WibuKey { get; set; }
    }

    /// <summary>
    /// The user data is nested in NewUser, whose group id FldUgrId may stay null;
    /// CreateUserResponse returns the new user's id.
    /// </summary>
    public class CreateUserRequest { public NewUser NewUser { get; set; } }
    /// <summary>
    /// UserGroup is a plain int, so this request can't clear a user's group, unlike
    /// NewUser.FldUgrId, which is nullable.
    /// </summary>
    public class UpdateUserRequest { public int UserId { get; set; } public bool IsCustomer { get; set; } public int UserGroup { get; set; } }
    /// <summary>
    /// ChangePasswordRequest also sends the old password, while ResetPasswordRequest sets a new
    /// password for UserId without one.
    /// </summary>
    public class ChangePasswordRequest { public int UserId { get; set; } public string OldPassword { get; set; } public string NewPassword { get; set; } }
    public class ResetPasswordRequest { public int UserId { get; set; } public string NewPassword { get; set; } }
    public class CreateUserGroupRequest { public string NewUserGroupName { get; set; } }
    public class DeleteUserGroupRequest { public int Id { get; set; } }
    /// <summary>
    /// Forms holds form ids, the same kind of int list that UserGroup.Forms keeps. Id is the
    /// group's id as CreateUserGroupResponse returns it.
    /// </summary>
    public class AddFormToUserGroupRequest { public int Id { get; set; } public List<int> Forms { get; set; } }
    public class RemoveFormsFromUserGroupRequest { public int Id { get; set; } public List<int> Forms { get; set; } }

    /// <summary>
    /// WibuBoxId names the key here, where most key requests call it WibuKey; Visible and Entry are
    /// nullable and can be left out.
    /// </summary>
    public class GetOptionsByKeyRequest { public string WibuBoxId { get; set; } public bool? Visible { get; set; } public int? Entry { get; set; } }

    /// <summary>
    /// Like the other key requests with a constructor, it takes the key string as its one argument.
    /// GetKeyDataResponse.KeyData comes back null when the server holds no content for that key.
    /// </summary>
    public class GetKeyDataRequest
    {
        public GetKeyDataRequest(string wibuKey) { WibuKey = wibuKey; }
        public string WibuKey { get; set; }
    }

    /// <summary>
    /// The reply's KeyTypeId is an int?, so callers must handle null as well as an id.
    /// </summary>
    public class GetKeyTypeRequest
    {
        public GetKeyTypeRequest(string wibuKey) { WibuKey = wibuKey; }
        public string WibuKey { get; set; }
    }

    /// <summary>
    /// The reply's RemoteContext is the same kind of context string that EvaluateKeyRequest and
    /// CompareKeyRequest carry.
    /// </summary>
    public class GetKeyContextRequest
    {
        public GetKeyContextRequest(string wibuKey) { WibuKey = wibuKey; }
        public string WibuKey { get; set; }
    }

    /// <summary>
    /// Option set ids are strings throughout (here, in OptionSet.FldOpsId and in the requests
    /// below), unlike the int ids of options, groups and machine types.
    /// </summary>
    public class GetOptionSetRequest
    {
        public GetOptionSetRequest(string optionSetId) { OptionSetId = optionSetId; }
        public string OptionSetId { get; set; }
    }

    /// <summary>
    /// Holds the same three strings, OpSetId, Order and Pos, that CreateOptionSetRequest sets for a
    /// new set.
    /// </summary>
    public class GetOptionSetsExtendedRequest { public string OpSetId { get; set; } public string Order { get; set; } public string Pos { get; set; } }
    public class DeleteOptionSetRequest { public string OptionSetId { get; set; } }

    public class GetOptionsByOptionSetRequest
    {
        public GetOptionsByOptionSetRequest(string optionSetId) { OptionSetId = optionSetId; }
        public string OptionSetId { get; set; }
    }

    /// <summary>
    /// Its fields mirror WibuKeyInfo, which EvaluateKeyResponse returns for a context. McFamilyId,
    /// GroupLevelId and ExpireDate are nullable in both types. Count and Master are not nullable
    /// here, so WibuKeyInfo's int? Count needs a value for null, and its int? Master must become a
    /// bool.
    /// </summary>
    public class CompareKeyRequest
    {
        public string WibuKey { get; set; }
        public string RemoteContext { get; set; }
        public int? McFamilyId { get; set; }
        public int? GroupLevelId { get; set; }
        public int Count { get; set; }
        public DateTime? ExpireDate { get; set; }
        public bool Master { get; set; }
        /// <summary>
        /// Option numbers, going by CompareKeyResponse, which reports its differences as option
        /// numbers. WibuKeyInfo.GetActiveOptionNr yields such numbers: bit 0 of OptionCodes[1]
        /// gives 1*24+0+1 = 25.
        /// </summary>
        public List<int> Options { get; set; }
    }

    /// <summary>
    /// Only the key is sent; the update comes back as a WibuKeyReburnObject.
    /// </summary>
    public class CalculateKeyUpdateRequest { public string WibuKey { get; set; } }

    /// <summary>
    /// The context text is set through the constructor. The reply is a WibuKeyInfo holding the
    /// values read from that context.
    /// </summary>
    public class EvaluateKeyRequest
    {
        public EvaluateKeyRequest(string context) { Context = context; }
        public string Context { get; set; }
    }

    public class DeleteKeyRequest { public string WibuKey { get; set; } }
    public class AddOptionSetToKeyRequest { public string WibuKey { get; set; } public string OptionSetId { get; set; } public string McSerial { get; set; } }

    /// <summary>
    /// All four values come through the constructor. userId is a plain int, so the int? from
    /// SettingsUtil.GetUserId must be unwrapped first, and .Value throws InvalidOperationException
    /// once Logout has set it to null. MoveOptionsResponse.Success reports the outcome.
    /// </summary>
    public class MoveOptionsRequest
    {
        public MoveOptionsRequest(string wibuBoxFrom, string wibuBoxTo, int userId, List<int> optionIds)
        {
            WibuBoxFrom = wibuBoxFrom;
            WibuBoxTo = wibuBoxTo;
            UserId = userId;
            OptionIds = optionIds;
        }
        public string WibuBoxFrom { get; set; }
        public string WibuBoxTo { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// Named as ids, unlike UpdateOptionRequest, which picks an option by Nr; Option has both
        /// an Id and a Nr.
        /// </summary>
        public List<int> OptionIds { get; set; }
    }

    /// <summary>
    /// McFamilyId takes the int id that McFamily keeps in FldMcfId.
    /// </summary>
    public class GetMachineTypesByMcFamilyRequest
    {
        public GetMachineTypesByMcFamilyRequest(int mcFamilyId) { McFamilyId = mcFamilyId; }
        public int McFamilyId { get; set; }
    }

    public class GetKeyTypesByMcFamilyRequest
    {
        public GetKeyTypesByMcFamilyRequest(int mcFamilyId) { McFamilyId = mcFamilyId; }
        public int McFamilyId { get; set; }
    }

    /// <summary>
    /// IncludeNonVisible is a plain bool, so a request that never sets it sends false.
    /// </summary>
    public class GetOptionsByMcFamilyRequest { public int McFamilyId { get; set; } public bool IncludeNonVisible { get; set; } }
    public class AddOptionsToOptionSetRequest { public string OptionSetId { get; set; } public List<int> OptionIds { get; set; } }
    public class RemoveOptionsFromOptionSetRequest { public string OptionSetId { get; set; } public List<int> OptionIds { get; set; } }

    /// <summary>
    /// Carries the new set's string id and its machine family, machine type and key type as int
    /// ids. UserId here is a body field, separate from the UserId header; being a plain int, it
    /// goes as 0 if left unset.
    /// </summary>
    public class CreateOptionSetRequest
    {
        public string OpSetId { get; set; }
        public string Order { get; set; }
        public string Pos { get; set; }
        public int UserId { get; set; }
        public int McTypeId { get; set; }
        public int KeyTypeId { get; set; }
        public int McFamilyId { get; set; }
    }

    public class ChangeMcTypeRequest { public string OptionSetId { get; set; } public int McTypeId { get; set; } }
    public class AddOptionsToOptionsSetByKeyTypeRequest { public string OptionSetId { get; set; } public int KeyTypeId { get; set; } public string Comment { get; set; } }
    /// <summary>
    /// GetOptionSetListFilter has no properties, so Filter carries nothing beyond being present or
    /// null. SelectTop left unset is 0.
    /// </summary>
    public class GetOptionSetListRequest { public int McFamilyId { get; set; } public int SelectTop { get; set; } public GetOptionSetListFilter Filter { get; set; } }

    /// <summary>
    /// Names the option by Nr and McFamilyId rather than by Id. Visible and Default are plain bools
    /// that the request always carries, so set both from the option's current values when only
    /// NewName changes.
    /// </summary>
    public class UpdateOptionRequest
    {
        public int Nr { get; set; }
        public int McFamilyId { get; set; }
        public string NewName { get; set; }
        public bool Visible { get; set; }
        public bool Default { get; set; }
    }

    /// <summary>
    /// AddMcTypeResponse returns the new type's Id, which is the McTypeId that UpdateMcTypeRequest
    /// and DeleteMcTypeRequest take. McFamily here is an int id, not a McFamily object.
    /// </summary>
    public class AddMcTypeRequest { public string Name { get; set; } public int McFamily { get; set; } }
    public class UpdateMcTypeRequest { public string NewName { get; set; } public int McTypeId { get; set; } }
    public class DeleteMcTypeRequest { public int McTypeId { get; set; } }
}

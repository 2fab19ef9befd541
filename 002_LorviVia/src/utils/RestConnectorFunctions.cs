/*
 * Wraps the calls a client makes to a REST service. Each public method fills a request object from
 * its arguments, names an endpoint path and passes both to one of the private Process helpers.
 * Those helpers call RestConnector.PostRequest or GetRequest. The typed ones then parse the JSON
 * body through DeserializeObject, while the NoResponseObject ones keep the raw body as a string.
 * Any exception inside a helper, whether from transport, a missing body or bad JSON, is logged and
 * turned into a RequestConnectorFunctionResponse with Success false and the exception message, so
 * callers check Success rather than catch. Nothing is stored between calls apart from the logger
 * and four integer fields.
 */
using log4net;
using OpmDataObjects.Requests;
using OpmDataObjects.Responses;
using OpmDataObjects.SharedObjects;
using LorviVia.aspects;
using System;
using System.Collections.Generic;
using LorviVia.wibuKeyUtils;
using Newtonsoft.Json;

namespace LorviVia.utils;

[LoggingAspect]
public static class RestConnectorFunctions
{
    /// <summary>
    /// Only error entries go through this logger: from the three catch blocks in the helpers and
    /// from DeserializeObject.
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(typeof(RestConnectorFunctions));

    public static int CnLogin = 1;
    public static int CnSystem = 2;
    public static int CnAdmin = 3;
    public static int CnModify = 4;

    [LoggingAspect]
    private static RequestConnectorFunctionResponse<T> ProcessPostRequest<T>(string function)
    {
        // Passes a null request object, for endpoints that take no payload, such as GetUsers and
        // GetUserGroups.
        return ProcessPostRequest<T>(function, null);
    }

    [LoggingAspect]
    private static RequestConnectorFunctionResponse<T> ProcessPostRequest<T>(string function, object requestObject)
    {
        // The lambda defers the POST so that it runs inside ProcessRequestBase's try. Calling
        // PostRequest here directly would let its exceptions escape to the public caller instead
        // of becoming a failed response.
        return ProcessRequestBase<T>(() => RestConnector.PostRequest(function, requestObject));
    }

    [LoggingAspect]
    private static RequestConnectorFunctionResponse<T> ProcessGetRequest<T>(string function)
    {
        // The GET variant sends only the endpoint path; no request object exists for it.
        return ProcessRequestBase<T>(() => RestConnector.GetRequest(function));
    }

    [LoggingAspect]
    private static RequestConnectorFunctionResponse<T> ProcessRequestBase<T>(Func<string> requestFunction)
    {
        try
        {
            // The network call and the parse share one try. A thrown transport error, a null or
            // blank body and JSON that does not fit T all end as the same failed response.
            // Example: a body of "null" for a class T makes JsonConvert return null,
            // DeserializeObject throws, and the caller gets Success false with ErrorMessage "Error
            // Deserializing json string: null".
            return CreateSuccessResponse<T>(DeserializeObject<T>(requestFunction()));
        }
        catch (Exception e)
        {
            // A parse failure is logged twice, once in DeserializeObject and again here, because
            // DeserializeObject rethrows after logging.
            log.Error("Rest function error", e);
            return CreateErrorResponse<T>(e);
        }
    }

    [LoggingAspect]
    private static RequestConnectorFunctionResponse<string> ProcessPostRequestNoResponseObject(string function)
    {
        // A no-payload POST whose body is returned unparsed; DeleteLog goes through here.
        return ProcessPostRequestNoResponseObject(function, null);
    }

    [LoggingAspect]
    private static RequestConnectorFunctionResponse<string> ProcessPostRequestNoResponseObject(string function, object requestObject)
    {
        try
        {
            // T is inferred as string from the raw body, so this response can never hold a parsed
            // object. No body (a status other than 200 or no answer at all) is an error.
            return CreateSuccessResponse(RestConnector.PostRequest(function, requestObject) ?? throw new Exception("No answer to " + function));
        }
        catch (Exception e)
        {
            log.Error("Rest function error", e);
            return CreateErrorResponse<string>(e);
        }
    }

    [LoggingAspect]
    private static RequestConnectorFunctionResponse<string> ProcessGetRequestNoResponseObject(string function)
    {
        try
        {
            // A raw-text GET, used by GetExportLog. A null body gives the ErrorMessage "No answer
            // to Log/ExportLog".
            return CreateSuccessResponse(RestConnector.GetRequest(function) ?? throw new Exception("No answer to " + function));
        }
        catch (Exception e)
        {
            log.Error("Rest function error", e);
            return CreateErrorResponse<string>(e);
        }
    }

    #region Generic Functions

    /// <summary>
    /// Public and, unlike the Process helpers, it throws. A null, empty or whitespace-only string
    /// raises a NullReferenceException whose message carries the input, and so does JSON that
    /// yields null. Newtonsoft parse errors pass through unchanged after logging.
    /// </summary>
    [LoggingAspect]
    public static T DeserializeObject<T>(string jsonString)
    {
        try
        {
            // The blank check comes before JsonConvert, so an empty body is reported with this
            // message rather than whatever Newtonsoft would do with it.
            if (string.IsNullOrWhiteSpace(jsonString))
                throw new NullReferenceException("Error Deserializing json string: " + jsonString);
            return JsonConvert.DeserializeObject<T>(jsonString) ?? throw new NullReferenceException("Error Deserializing json string: " + jsonString);
        }
        catch (Exception e)
        {
            log.Error("Error deserializing ", e);
            // A bare throw keeps the original exception and stack trace for ProcessRequestBase,
            // which turns it into a failed response.
            throw;
        }
    }

    [LoggingAspect]
    private static RequestConnectorFunctionResponse<T> CreateSuccessResponse<T>(T response)
    {
        // ErrorMessage is set to null explicitly, so callers may treat a non-null ErrorMessage as
        // a sign of failure.
        return new RequestConnectorFunctionResponse<T>()
        {
            Success = true,
            ErrorMessage = null,
            ResponseObject = response
        };
    }

    [LoggingAspect]
    private static RequestConnectorFunctionResponse<T> CreateErrorResponse<T>(Exception e)
    {
        // ResponseObject is not assigned here. Only e.Message reaches the caller; the exception
        // type, inner exceptions and stack trace appear only in the log entry written before this
        // call.
        return new RequestConnectorFunctionResponse<T>()
        {
            Success = false,
            ErrorMessage = e.Message
        };
    }
    #endregion

    #region Log

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<ReadLogResponse> ReadLog(string userName, int? logCategory, bool asc)
    {
        // A null logCategory is sent unchanged in the request, and asc is passed straight into
        // Asc.
        var request = new ReadLogRequest
        {
            UserName = userName,
            LogCategory = logCategory,
            Asc = asc
        };

        // The body is parsed into ReadLogResponse, so a reply that is not JSON gives Success false
        // even if the server accepted the call.
        return ProcessPostRequest<ReadLogResponse>("Log/ReadLog", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<string> WriteLog(int logCategory, string logText)
    {
        // WriteLog expects no parsed reply. Success here only means a non-null body came back.
        var request = new WriteLogRequest
        {
            LogCategory = logCategory,
            LogText = logText
        };

        return ProcessPostRequestNoResponseObject("Log/WriteLog", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<string> GetExportLog()
    {
        // The export is fetched by GET and handed back as the raw body string in ResponseObject,
        // with no JSON parsing.
        return ProcessGetRequestNoResponseObject("Log/ExportLog");
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<string> DeleteLog()
    {
        // Posts with no request object and returns the raw body string.
        return ProcessPostRequestNoResponseObject("Log/DeleteLog");
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<GetLogCategoriesResult> GetLogCategories()
    {
        // One of the few typed GETs; the endpoint path alone identifies the data, and the reply is
        // parsed into GetLogCategoriesResult.
        return ProcessGetRequest<GetLogCategoriesResult>("Log/GetLogCategories");
    }
    #endregion

    #region User

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<LoginResponse> Login(string username, string password )
    {
        // The credentials go into the request object through named constructor arguments and are
        // sent in the POST body, not in the path.
        var request = new LoginRequest(username: username, password: password);
        return ProcessPostRequest<LoginResponse>("User/Login", request);
    }
    [LoggingAspect]
    public static RequestConnectorFunctionResponse<GetUserGroupRightsByKeyResponse> GetUserGroupRightsByKey(WibuKeyConnected wibuKey)
    {
        // A null key, or a key whose SerialText is null, is sent as an empty serial string, so the
        // request is still made and the server's answer decides the outcome.
        var request = new GetUserGroupRightsByKeyRequest(wibuKey?.SerialText ?? "");
        return ProcessPostRequest<GetUserGroupRightsByKeyResponse>("WibuBox/GetUserGroupRightsByKey", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<CreateUserResponse> CreateUser(string fldUsrName, string password, int? fldUgrId, bool fldUsrIsCustomer)
    {
        // The user fields are wrapped in NewUser and then nested in CreateUserRequest, so the
        // posted JSON has the user one level down. A null fldUgrId is sent as is.
        var newUser = new NewUser
        {
            FldUsrName = fldUsrName,
            Password = password,
            FldUgrId = fldUgrId,
            FldUsrIsCustomer = fldUsrIsCustomer
        };

        var request = new CreateUserRequest
        {
            NewUser = newUser
        };

        return ProcessPostRequest<CreateUserResponse>("User/CreateUser", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<GetUsersNonCustomerNonSystemResponse> GetUsers()
    {
        // Uses POST with no payload rather than GET, through the single-argument
        // ProcessPostRequest overload.
        return ProcessPostRequest<GetUsersNonCustomerNonSystemResponse>("User/GetUsersNonCustomerNonSystem");
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<string> UpdateUser(int userId, bool isCustomer, int userGroup)
    {
        var request = new UpdateUserRequest
        {
            UserId = userId,
            IsCustomer = isCustomer,
            UserGroup = userGroup
        };

        // The reply is not parsed; ResponseObject holds the raw body text.
        return ProcessPostRequestNoResponseObject("User/UpdateUser", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<string> ChangePassword(int userId, string oldPassword, string newPassword)
    {
        var request = new ChangePasswordRequest
        {
            UserId = userId,
            OldPassword = oldPassword,
            NewPassword = newPassword
        };

        // Both passwords travel in the request body. The outcome comes only from whether a body is
        // returned, because the reply is kept as a raw string.
        return ProcessPostRequestNoResponseObject("User/ChangePassword", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<string> ResetPassword(int userId, string newPassword)
    {
        var request = new ResetPasswordRequest
        {
            UserId = userId,
            NewPassword = newPassword
        };

        // Unlike ChangePassword, no old password is sent, only the user id and the new one.
        return ProcessPostRequestNoResponseObject("User/ResetPassword", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<GetUserGroupsResponse> GetUserGroups()
    {
        // A POST with no payload, like GetUsers.
        return ProcessPostRequest<GetUserGroupsResponse>("User/GetUserGroups");
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<CreateUserGroupResponse> CreateUserGroup(string newUserGroupName)
    {
        var request = new CreateUserGroupRequest
        {
            NewUserGroupName = newUserGroupName
        };

        return ProcessPostRequest<CreateUserGroupResponse>("User/CreateUserGroup", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<DeleteUserGroupResponse> DeleteUserGroup(int id)
    {
        var request = new DeleteUserGroupRequest
        {
            Id = id
        };

        // Sends only the numeric id; the reply is parsed into DeleteUserGroupResponse.
        return ProcessPostRequest<DeleteUserGroupResponse>("User/DeleteUserGroup", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<AddFormToUserGroupResponse> AddFormToUserGroup(int id, List<int> forms)
    {
        var request = new AddFormToUserGroupRequest
        {
            Id = id,
            Forms = forms
        };
        // The forms list is placed in the request unchanged; a null or empty list is sent as it
        // is.
        return ProcessPostRequest<AddFormToUserGroupResponse>("User/AddFormToUserGroup", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<RemoveFormsFromUserGroupResponse> RemoveFormsFromUserGroup(int id, List<int> forms)
    {
        var request = new RemoveFormsFromUserGroupRequest
        {
            Id = id,
            Forms = forms
        };

        // Mirrors AddFormToUserGroup with the same id and list shape, posted to the removal
        // endpoint.
        return ProcessPostRequest<RemoveFormsFromUserGroupResponse>("User/RemoveFormsFromUserGroup", request);
    }
    #endregion

    #region Wibu

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<GetOptionsByKeyResponse> GetOptionsByKey(WibuKeyConnected wibuKey, bool? visible, int? entry = null)
    {
        // wibuKey is dereferenced here without a null check, before any helper's try. A null key
        // therefore throws to the caller instead of producing Success false, unlike GetKeyData and
        // GetUserGroupRightsByKey.
        var request = new GetOptionsByKeyRequest()
        {
            WibuBoxId = wibuKey.SerialText,
            Visible = visible,
            Entry = entry
        };
        return ProcessPostRequest<GetOptionsByKeyResponse>("WibuBox/GetOptionsByKey", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<GetKeyDataResponse> GetKeyData(WibuKeyConnected wibuKey)
    {
        // The same null-to-empty-string fallback as GetUserGroupRightsByKey.
        var request = new GetKeyDataRequest(wibuKey?.SerialText ?? "");
        return ProcessPostRequest<GetKeyDataResponse>("WibuBox/GetKeyData", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<GetKeyTypeResponse> GetKeyType(WibuKeyConnected wibuKey)
    {
        // Uses the same empty-serial fallback as GetKeyData.
        var request = new GetKeyTypeRequest(wibuKey?.SerialText ?? "");
        return ProcessPostRequest<GetKeyTypeResponse>("WibuBox/GetKeyType", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<GetKeyContextResponse> GetKeyContext(WibuKeyConnected wibuKey)
    {
        // Uses the same empty-serial fallback as GetKeyData.
        var request = new GetKeyContextRequest(wibuKey?.SerialText ?? "");
        return ProcessPostRequest<GetKeyContextResponse>("WibuBox/GetKeyContext", request);
    }
    #endregion

    #region OpSet

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<GetOptionSetResponse> GetOptionSet(string optionSetId)
    {
        var request = new GetOptionSetRequest(optionSetId);
        // The option set id is passed straight into the request constructor; a null id is not
        // checked here.
        return ProcessPostRequest<GetOptionSetResponse>("OptionSet/GetOptionSet", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<GetOptionSetsExtendedResponse> GetOptionSetExtended(string opSetId, string order, string pos)
    {
        // order and pos are strings passed through unchanged, matching CreateOptionSet's
        // parameters.
        var request = new GetOptionSetsExtendedRequest
        {
            OpSetId = opSetId,
            Order = order,
            Pos = pos
        };

        return ProcessPostRequest<GetOptionSetsExtendedResponse>("OptionSet/GetOptionSetExtended", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<string> DeleteOptionSet(string optionSetId)
    {
        var request = new DeleteOptionSetRequest()
        {
            OptionSetId = optionSetId
        };

        // The reply is kept as a raw string, like the other NoResponseObject calls.
        return ProcessPostRequestNoResponseObject("OptionSet/DeleteOptionSet", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<GetOptionsByOptionSetResponse> GetOptionsByOptionSet(string optionSetId)
    {
        var request = new GetOptionsByOptionSetRequest(optionSetId);
        return ProcessPostRequest<GetOptionsByOptionSetResponse>("OptionSet/GetOptionsByOptionSet", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<CompareKeyResponse> GetCompareKey(WibuKeyConnected wibuKey, WibuKeyInfo wibuKeyInfo)
    {
        // Both arguments are dereferenced while the request is being built, outside the helper's
        // try, so neither may be null.
        var request = new CompareKeyRequest
        {
            WibuKey = wibuKey.SerialText,
            RemoteContext = wibuKey.ContextData,
            McFamilyId = wibuKeyInfo.MCFamily,
            GroupLevelId = wibuKeyInfo.GroupLevel,
            Count = wibuKeyInfo.Count ?? 0,
            ExpireDate = wibuKeyInfo.ExpireDate,
            Master = wibuKeyInfo.Master == 1,
            Options = wibuKeyInfo.GetActiveOptionNr()
        };
        return ProcessPostRequest<CompareKeyResponse>("WibuBox/CompareKey", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<CalculateKeyUpdateResponse> CalculateKeyUpdate(string serialText)
    {
        // Takes the serial text directly rather than a WibuKeyConnected, so no null fallback
        // applies.
        var request = new CalculateKeyUpdateRequest
        {
            WibuKey = serialText
        };

        return ProcessPostRequest<CalculateKeyUpdateResponse>("WibuBox/CalculateKeyUpdate", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<EvaluateKeyResponse> EvaluateKeyContent(string context)
    {
        // The context string is passed unchanged into the request constructor.
        var request = new EvaluateKeyRequest(context);
        return ProcessPostRequest<EvaluateKeyResponse>("WibuBox/EvaluateKeyContent", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<string> DeleteKey(string wibuKey)
    {
        var request = new DeleteKeyRequest
        {
            WibuKey = wibuKey
        };
        // The key is identified only by the given string. The reply is kept raw, so success means
        // only that a body was returned.
        return ProcessPostRequestNoResponseObject("WibuBox/DeleteKey", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<string> GetAddOptionSetToKey(string wibuKey, string optionSetId, string mcSerial)
    {
        var request = new AddOptionSetToKeyRequest
        {
            WibuKey = wibuKey,
            OptionSetId = optionSetId,
            McSerial = mcSerial
        };

        // Despite the Get prefix on the method, this posts to AddOptionSetToKey and returns the
        // raw body string.
        return ProcessPostRequestNoResponseObject("WibuBox/AddOptionSetToKey", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<MoveOptionsResponse> GetMoveOptions(string wibuBoxFrom, string wibuBoxTo, int userId, List<int> optionIds)
    {
        // All four values go to the request constructor in this order: from-box, to-box, user id,
        // option ids.
        var request = new MoveOptionsRequest(wibuBoxFrom, wibuBoxTo, userId, optionIds);
        return ProcessPostRequest<MoveOptionsResponse>("WibuBox/MoveOptions", request);
    }

    #endregion

    #region McFamily

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<GetMcFamiliesResponse> GetMcFamilies()
    {
        // A typed GET with no request object; the reply is parsed into GetMcFamiliesResponse.
        return ProcessGetRequest<GetMcFamiliesResponse>("McFamily/GetMcFamilies");
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<GetMachineTypesByMcFamilyResponse> GetMachineTypesByMcFamily(int mcFamilyId)
    {
        var request = new GetMachineTypesByMcFamilyRequest(mcFamilyId);
        return ProcessPostRequest<GetMachineTypesByMcFamilyResponse>("McFamily/GetMachineTypesByMcFamily", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<GetKeyTypesByMcFamilyResponse> GetKeyTypesByMcFamily(int mcFamilyId)
    {
        var request = new GetKeyTypesByMcFamilyRequest(mcFamilyId);
        // Built the same way as GetMachineTypesByMcFamily, with the family id passed to the
        // constructor.
        return ProcessPostRequest<GetKeyTypesByMcFamilyResponse>("McFamily/GetKeyTypesByMcFamily", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<GetOptionsByMcFamilyResponse> GetOptionsByMcFamily(int mcFamilyId, bool includeNonVisible)
    {
        var request = new GetOptionsByMcFamilyRequest
        {
            McFamilyId = mcFamilyId,
            IncludeNonVisible = includeNonVisible
        };

        // includeNonVisible is sent as IncludeNonVisible; this method does no filtering itself.
        return ProcessPostRequest<GetOptionsByMcFamilyResponse>("McFamily/GetOptionsByMcFamily", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<AddOptionsToOptionSetResponse> AddOptionsToOptionSet(string optionSetId, List<int> optionIds)
    {
        var request = new AddOptionsToOptionSetRequest()
        {
            OptionSetId = optionSetId,
            OptionIds = optionIds
        };
        // Posts to an OptionSet endpoint even though it sits in the McFamily region. The id list
        // is sent unchanged.
        return ProcessPostRequest<AddOptionsToOptionSetResponse>("OptionSet/AddOptionsToOptionSet", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<RemoveOptionsFromOptionSetResponse> RemoveOptionsFromOptionSet(string optionSetId, List<int> optionIds)
    {
        var request = new RemoveOptionsFromOptionSetRequest()
        {
            OptionSetId = optionSetId,
            OptionIds = optionIds
        };

        // Mirrors AddOptionsToOptionSet with the same request shape, sent to the removal endpoint.
        return ProcessPostRequest<RemoveOptionsFromOptionSetResponse>("OptionSet/RemoveOptionsFromOptionSet", request);
    }
    #endregion

    #region New stuff

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<string> CreateOptionSet(string opSetId, string order, string pos, int userId, int mcTypeId, int keyTypeId, int mcFamilyId)
    {
        var request = new CreateOptionSetRequest
        {
            OpSetId = opSetId,
            Order = order,
            Pos = pos,
            UserId = userId,
            McTypeId = mcTypeId,
            KeyTypeId = keyTypeId,
            McFamilyId = mcFamilyId,
        };

        // Creation returns only the raw body string, so callers get no parsed result. A follow-up
        // call such as GetOptionSet is the way to read the new set back.
        return ProcessPostRequestNoResponseObject("OptionSet/CreateOptionSet", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<ChangeMcTypeResponse> ChangeMcType(string optionSetId, int mcTypeId)
    {
        var request = new ChangeMcTypeRequest
        {
            OptionSetId = optionSetId,
            McTypeId = mcTypeId
        };

        // Sends the option set id and the new machine type id; the reply is parsed into
        // ChangeMcTypeResponse.
        return ProcessPostRequest<ChangeMcTypeResponse>("OptionSet/ChangeMcType", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<AddOptionsToOptionsSetByKeyTypeResponse> AddOptionsToOptionsSetByKeyType(string optionSetId, int keyTypeId, string comment)
    {
        var request = new AddOptionsToOptionsSetByKeyTypeRequest
        {
            OptionSetId = optionSetId,
            KeyTypeId = keyTypeId,
            Comment = comment,
        };

        // The comment text goes into the request unchanged, next to the key type id.
        return ProcessPostRequest<AddOptionsToOptionsSetByKeyTypeResponse>("OptionSet/AddOptionsToOptionsSetByKeyType", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<GetOptionSetListResponse> GetOptionSetList(int mcFamilyId, int selectTop, GetOptionSetListFilter optionSetListFilter)
    {
        var request = new GetOptionSetListRequest
        {
            McFamilyId = mcFamilyId,
            SelectTop = selectTop,
            Filter = optionSetListFilter
        };
        // The filter object is sent as given, next to the family id and the SelectTop count.
        return ProcessPostRequest<GetOptionSetListResponse>("OptionSet/GetOptionSetList", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<UpdateOptionResponse> UpdateOption(int nr, int mcFamilyId, string newName, bool visible, bool defaultValue)
    {
        var request = new UpdateOptionRequest
        {
            Nr = nr,
            McFamilyId = mcFamilyId,
            NewName = newName,
            Visible = visible,
            Default = defaultValue
        };

        // defaultValue is sent as Default. This is the only call here that targets the Option
        // endpoint group.
        return ProcessPostRequest<UpdateOptionResponse>("Option/UpdateOption", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<AddMcTypeResponse> AddMcType(string name, int mcFamily)
    {
        var request = new AddMcTypeRequest
        {
            Name = name,
            McFamily = mcFamily
        };

        // The McType endpoints use short action names: Add, Update and Delete.
        return ProcessPostRequest<AddMcTypeResponse>("McType/Add", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<UpdateMcTypeResponse> UpdateMcType(string newName, int mcTypeId)
    {
        var request = new UpdateMcTypeRequest
        {
            NewName = newName,
            McTypeId = mcTypeId
        };

        // The new name and type id are sent together; the reply is parsed into
        // UpdateMcTypeResponse.
        return ProcessPostRequest<UpdateMcTypeResponse>("McType/Update", request);
    }

    [LoggingAspect]
    public static RequestConnectorFunctionResponse<DeleteMcTypeResponse> DeleteMcType(int mcTypeId)
    {
        var request = new DeleteMcTypeRequest
        {
            McTypeId = mcTypeId
        };

        // Only the type id is sent; the reply is parsed into DeleteMcTypeResponse.
        return ProcessPostRequest<DeleteMcTypeResponse>("McType/Delete", request);
    }
    #endregion

}

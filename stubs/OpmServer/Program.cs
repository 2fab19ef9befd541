// Stand-in for the OPM server, which can't be had here: a small working replacement with one
// route per endpoint the client calls, working on in-memory data loaded from a JSON seed file.
// Start: dotnet run --project stubs/OpmServer -- --urls http://127.0.0.1:5080 [--seed FILE] [--apikey KEY]
// Replies as the client reads them: a text body is an error for the endpoints whose reply the client
// keeps as text (empty = done); the others answer JSON, or an error status for a failed call.
using System.Globalization;
using System.Text;
using System.Text.Json;
using OpmDataObjects.Requests;
using OpmDataObjects.Responses;
using OpmDataObjects.SharedObjects;
using OpmDataObjects.Utils;

OpmServer.OpmServerApp.Create(args).Run();

namespace OpmServer
{
    public static class OpmServerApp
    {
        private const int FirmCode = 893;
        private const int CustomerHeader = 0xA00000;

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var seed = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
            var db = JsonSerializer.Deserialize<Store>(File.ReadAllText(seed));
            db.ApiKey = builder.Configuration["apikey"] ?? db.ApiKey;

            var app = builder.Build();
            var gate = new SemaphoreSlim(1);
            app.Use(async (context, next) =>
            {
                if (context.Request.Headers[OpmHeaderNames.ApiKey] != db.ApiKey)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await gate.WaitAsync();
                try { await next(); } finally { gate.Release(); }
            });

            MapLog(app, db);
            MapUser(app, db);
            MapWibuBox(app, db);
            MapOptionSet(app, db);
            MapFamilies(app, db);
            return app;
        }

        private static IResult Done() => Results.Text("");
        private static IResult Fail(string error) => Results.Text(error);

        private static int NextId(IEnumerable<int> ids) => ids.DefaultIfEmpty().Max() + 1;

        /// <summary>Option Nr n is bit (n-1)%24 of this slot.</summary>
        private static int OptionSlot(int nr) => 2 + (nr - 1) / 24;

        private static int? CallerId(HttpContext context)
            => int.TryParse(context.Request.Headers[OpmHeaderNames.UserId], out var id) ? id : null;

        private static void MapLog(WebApplication app, Store db)
        {
            app.MapPost("Log/ReadLog", (ReadLogRequest r) =>
            {
                var logs = db.Logs.Where(l => (r.LogCategory == null || l.Category == r.LogCategory)
                    && (string.IsNullOrEmpty(r.UserName) || db.User(l.UserId)?.Name == r.UserName));
                return Results.Ok(new ReadLogResponse { Logs = (r.Asc ? logs.OrderBy(l => l.Time) : logs.OrderByDescending(l => l.Time)).ToList() });
            });
            app.MapPost("Log/WriteLog", (WriteLogRequest r, HttpContext context) =>
            {
                if (!db.LogCategories.Exists(c => c.Id == r.LogCategory)) return Fail($"Log category {r.LogCategory} is unknown.");
                db.Logs.Add(new LogEntry { Time = DateTime.Now, Category = r.LogCategory, UserId = CallerId(context), Text = r.LogText });
                return Done();
            });
            app.MapGet("Log/ExportLog", () => Results.Text(string.Concat(db.Logs.Select(l =>
                $"{l.Time:yyyy-MM-dd HH:mm:ss};{l.Category};{db.User(l.UserId)?.Name};{l.Text}\n"))));
            app.MapPost("Log/DeleteLog", () =>
            {
                db.Logs.Clear();
                return Done();
            });
            app.MapGet("Log/GetLogCategories", () => Results.Ok(new GetLogCategoriesResult { LogCategories = db.LogCategories }));
        }

        private static void MapUser(WebApplication app, Store db)
        {
            app.MapPost("User/Login", (LoginRequest r) =>
            {
                var user = db.Users.Find(u => u.Name == r.Username && u.Password == r.Password);
                return user == null ? Results.Unauthorized() : Results.Ok(new LoginResponse { UserId = user.Id, UserName = user.Name });
            });
            app.MapPost("User/CreateUser", (CreateUserRequest r) =>
            {
                var newUser = r.NewUser;
                if (string.IsNullOrWhiteSpace(newUser?.FldUsrName) || db.Users.Exists(u => u.Name == newUser.FldUsrName)) return Results.Conflict();
                if (newUser.FldUgrId != null && db.Group(newUser.FldUgrId.Value) == null) return Results.NotFound();
                var user = new UserRecord
                {
                    Id = NextId(db.Users.Select(u => u.Id)),
                    Name = newUser.FldUsrName,
                    Password = newUser.Password,
                    GroupId = newUser.FldUgrId,
                    IsCustomer = newUser.FldUsrIsCustomer
                };
                db.Users.Add(user);
                return Results.Ok(new CreateUserResponse { UserId = user.Id });
            });
            app.MapPost("User/GetUsersNonCustomerNonSystem", () => Results.Ok(new GetUsersNonCustomerNonSystemResponse
            {
                Users = db.Users.Where(u => !u.IsCustomer && !u.IsSystem).Select(u => new User { Id = u.Id, Name = u.Name, GroupId = u.GroupId }).ToList()
            }));
            app.MapPost("User/UpdateUser", (UpdateUserRequest r) =>
            {
                var user = db.User(r.UserId);
                if (user == null) return Fail($"User {r.UserId} is unknown.");
                if (db.Group(r.UserGroup) == null) return Fail($"User group {r.UserGroup} is unknown.");
                user.IsCustomer = r.IsCustomer;
                user.GroupId = r.UserGroup;
                return Done();
            });
            app.MapPost("User/ChangePassword", (ChangePasswordRequest r) =>
            {
                var user = db.User(r.UserId);
                if (user == null) return Fail($"User {r.UserId} is unknown.");
                if (user.Password != r.OldPassword) return Fail("The old password is wrong.");
                user.Password = r.NewPassword;
                return Done();
            });
            app.MapPost("User/ResetPassword", (ResetPasswordRequest r) =>
            {
                var user = db.User(r.UserId);
                if (user == null) return Fail($"User {r.UserId} is unknown.");
                user.Password = r.NewPassword;
                return Done();
            });
            app.MapPost("User/GetUserGroups", () => Results.Ok(new GetUserGroupsResponse { UserGroups = db.Groups }));
            app.MapPost("User/CreateUserGroup", (CreateUserGroupRequest r) =>
            {
                if (string.IsNullOrWhiteSpace(r.NewUserGroupName) || db.Groups.Exists(g => g.Name == r.NewUserGroupName)) return Results.Conflict();
                var group = new UserGroup { Id = NextId(db.Groups.Select(g => g.Id)), Name = r.NewUserGroupName };
                db.Groups.Add(group);
                return Results.Ok(new CreateUserGroupResponse { Id = group.Id });
            });
            app.MapPost("User/DeleteUserGroup", (DeleteUserGroupRequest r) =>
            {
                var group = db.Group(r.Id);
                if (group == null) return Results.NotFound();
                if (db.Users.Exists(u => u.GroupId == r.Id)) return Results.Conflict();
                db.Groups.Remove(group);
                return Results.Ok(new { });
            });
            app.MapPost("User/AddFormToUserGroup", (AddFormToUserGroupRequest r) =>
            {
                var group = db.Group(r.Id);
                if (group == null) return Results.NotFound();
                group.Forms = group.Forms.Union(r.Forms ?? new()).ToList();
                return Results.Ok(new { });
            });
            app.MapPost("User/RemoveFormsFromUserGroup", (RemoveFormsFromUserGroupRequest r) =>
            {
                var group = db.Group(r.Id);
                if (group == null) return Results.NotFound();
                group.Forms = group.Forms.Except(r.Forms ?? new()).ToList();
                return Results.Ok(new { });
            });
        }

        /// <summary>Slot -> user code of a context text "serial slot=firmcode:usercode(hex) ...".</summary>
        private static (string Serial, int[] Codes) ParseContext(string context)
        {
            var parts = (context ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var codes = new int[10];
            foreach (var part in parts.Skip(1))
            {
                var slot = part.Split('=', ':');
                if (int.Parse(slot[1]) != FirmCode) throw new FormatException("Foreign firm code " + slot[1]);
                codes[int.Parse(slot[0]) - 1] = int.Parse(slot[2], NumberStyles.HexNumber);
            }
            return (parts[0], codes);
        }

        private static bool Unreadable(Exception e) => e is FormatException || e is IndexOutOfRangeException || e is OverflowException;

        private static List<int> OptionNrs(Store db, KeyRecord key)
            => key == null ? new() : db.OptionsOf(key.Options).Select(o => o.Nr).ToList();

        private static void MapWibuBox(WebApplication app, Store db)
        {
            app.MapPost("WibuBox/GetUserGroupRightsByKey", (GetUserGroupRightsByKeyRequest r) =>
            {
                var user = string.IsNullOrEmpty(r.WibuKey) ? null : db.Users.Find(u => u.Key == r.WibuKey);
                if (user == null) return Results.Ok(new GetUserGroupRightsByKeyResponse());
                return Results.Ok(new GetUserGroupRightsByKeyResponse
                {
                    UserId = user.Id,
                    UserName = user.Name,
                    Forms = user.GroupId == null ? new() : db.Group(user.GroupId.Value)?.Forms ?? new()
                });
            });
            app.MapPost("WibuBox/EvaluateKeyContent", (EvaluateKeyRequest r) =>
            {
                try
                {
                    var (serial, codes) = ParseContext(r.Context);
                    var key = db.Key(serial);
                    int header = codes[0];
                    return Results.Ok(new EvaluateKeyResponse
                    {
                        WibuKeyInfo = new WibuKeyInfo
                        {
                            MCFamily = db.KeyType(key?.KeyTypeId)?.McFamilyId,
                            GroupLevel = header >> 20 == 5 ? header & 0xF : null,
                            Count = key?.ExpireCounter,
                            ExpireDate = key?.ExpireDate,
                            Master = header == 0xC00000 ? 1 : 0,
                            OptionCodes = codes[1..]
                        }
                    });
                }
                catch (Exception e) when (Unreadable(e))
                {
                    return Results.Ok(new EvaluateKeyResponse { WibuKeyInfo = new WibuKeyInfo { Error = "The key content can't be read: " + e.Message } });
                }
            });
            app.MapPost("WibuBox/CompareKey", (CompareKeyRequest r) =>
            {
                var key = db.KeyOrNew(r.WibuKey);
                key.RemoteContext = r.RemoteContext;
                try { key.HeaderCode = ParseContext(r.RemoteContext).Codes[0]; }
                catch (Exception e) when (Unreadable(e)) { }
                var inDb = OptionNrs(db, key);
                var onKey = r.Options ?? new();
                var additional = inDb.Except(onKey).ToList();
                var missing = onKey.Except(inDb).ToList();
                bool groupDiffers = r.GroupLevelId != key.GroupLevel;
                if (additional.Count == 0 && missing.Count == 0 && !groupDiffers) return Results.Ok(new CompareKeyResponse());
                return Results.Ok(new CompareKeyResponse
                {
                    KeyData = new CompareKeyResponse.KeyDataObject
                    {
                        GroupLevelId = groupDiffers ? key.GroupLevel ?? 0 : null,
                        OptionsAdditionalInDb = additional.Count > 0 ? additional : null,
                        OptionsMissingFromDb = missing.Count > 0 ? missing : null
                    }
                });
            });
            app.MapPost("WibuBox/CalculateKeyUpdate", (CalculateKeyUpdateRequest r) =>
            {
                var key = db.Key(r.WibuKey);
                var nrs = OptionNrs(db, key);
                if (string.IsNullOrWhiteSpace(r.WibuKey) || nrs.Exists(nr => nr < 1 || nr > 9 * 24))
                    return Results.Ok(new CalculateKeyUpdateResponse { WibuKeyReburnObject = new WibuKeyReburnObject { Error = "No update can be calculated for key " + r.WibuKey } });
                var update1 = $"{r.WibuKey} 1={FirmCode}:{key?.HeaderCode ?? CustomerHeader:X6}"
                    + string.Concat(Enumerable.Range(2, 9).Select(slot => $" {slot}=-"));
                var codes = new int[11];
                foreach (var nr in nrs) codes[OptionSlot(nr)] |= 1 << ((nr - 1) % 24);
                string Slots(int from, int to) => string.Concat(Enumerable.Range(from, to - from + 1)
                    .Select(slot => $" {slot}=" + (codes[slot] == 0 ? "-" : $"{FirmCode}:{codes[slot]:X6}")));
                string Base64(string update) => Convert.ToBase64String(Encoding.UTF8.GetBytes(update));
                return Results.Ok(new CalculateKeyUpdateResponse
                {
                    WibuKeyReburnObject = new WibuKeyReburnObject
                    {
                        RemoteUpdate1 = Base64(update1),
                        RemoteUpdate2 = Base64(r.WibuKey + Slots(2, 6)),
                        RemoteUpdate3 = Base64(r.WibuKey + Slots(7, 10))
                    }
                });
            });
            app.MapPost("WibuBox/GetKeyData", (GetKeyDataRequest r) =>
            {
                var key = db.Key(r.WibuKey);
                var keyType = db.KeyType(key?.KeyTypeId);
                if (keyType == null) return Results.Ok(new GetKeyDataResponse());
                return Results.Ok(new GetKeyDataResponse
                {
                    KeyData = new GetKeyDataResponse.KeyDataObject
                    {
                        McFamilyName = db.Family(keyType.McFamilyId)?.Name,
                        KeyTypeName = keyType.Name,
                        ExpireDate = key.ExpireDate,
                        ExpireCounter = key.ExpireCounter,
                        McSerialNo = key.McSerial,
                        UserName = db.User(key.UserId)?.Name,
                        HasExpDate = keyType.HasExpDate,
                        HasExpCounter = keyType.HasExpCounter
                    }
                });
            });
            app.MapPost("WibuBox/GetKeyType", (GetKeyTypeRequest r) => Results.Ok(new GetKeyTypeResponse { KeyTypeId = db.Key(r.WibuKey)?.KeyTypeId }));
            app.MapPost("WibuBox/GetKeyContext", (GetKeyContextRequest r) => Results.Ok(new GetKeyContextResponse { RemoteContext = db.Key(r.WibuKey)?.RemoteContext }));
            app.MapPost("WibuBox/GetOptionsByKey", (GetOptionsByKeyRequest r) => Results.Ok(new GetOptionsByKeyResponse
            {
                Options = db.OptionsOf(db.Key(r.WibuBoxId)?.Options ?? new())
                    .Where(o => (r.Visible != true || o.Visible) && (r.Entry == null || OptionSlot(o.Nr) == r.Entry))
                    .Select(Store.ToOption).ToList()
            }));
            app.MapPost("WibuBox/AddOptionSetToKey", (AddOptionSetToKeyRequest r) =>
            {
                var set = db.OptionSet(r.OptionSetId);
                if (set == null) return Fail($"Option set {r.OptionSetId} is unknown.");
                if (set.WibuKey != null) return Fail($"Option set {r.OptionSetId} has been used.");
                if (string.IsNullOrWhiteSpace(r.WibuKey)) return Fail("No key.");
                var key = db.KeyOrNew(r.WibuKey);
                if (key.KeyTypeId != null && key.KeyTypeId != set.KeyTypeId) return Fail($"Key {r.WibuKey} has another key type.");
                set.WibuKey = key.Serial;
                key.KeyTypeId = set.KeyTypeId;
                key.UserId = set.UserId;
                if (!string.IsNullOrWhiteSpace(r.McSerial)) key.McSerial = r.McSerial;
                key.ExpireDate = set.ExpireDate;
                key.ExpireCounter = set.ExpireCounter;
                key.Options = key.Options.Union(set.Options).ToList();
                return Done();
            });
            app.MapPost("WibuBox/DeleteKey", (DeleteKeyRequest r) =>
            {
                var key = db.Key(r.WibuKey);
                if (key == null) return Fail($"Key {r.WibuKey} is unknown.");
                key.Options = new();
                key.KeyTypeId = key.UserId = key.ExpireCounter = null;
                key.McSerial = null;
                key.ExpireDate = null;
                return Done();
            });
            app.MapPost("WibuBox/MoveOptions", (MoveOptionsRequest r) =>
            {
                var from = db.Key(r.WibuBoxFrom);
                var to = db.Key(r.WibuBoxTo);
                if (from == null || to == null || from == to || from.KeyTypeId != to.KeyTypeId || r.OptionIds == null
                    || r.OptionIds.Count == 0 || !r.OptionIds.All(from.Options.Contains))
                    return Results.Ok(new MoveOptionsResponse { Success = false });
                from.Options = from.Options.Except(r.OptionIds).ToList();
                to.Options = to.Options.Union(r.OptionIds).ToList();
                return Results.Ok(new MoveOptionsResponse { Success = true });
            });
        }

        private static void MapOptionSet(WebApplication app, Store db)
        {
            app.MapPost("OptionSet/GetOptionSet", (GetOptionSetRequest r) =>
            {
                var set = db.OptionSet(r.OptionSetId);
                return Results.Ok(new GetOptionSetResponse { OptionSet = set == null ? null : db.ToOptionSet(set) });
            });
            app.MapPost("OptionSet/GetOptionSetExtended", (GetOptionSetsExtendedRequest r) => Results.Ok(new GetOptionSetsExtendedResponse
            {
                OptionSets = db.OptionSets.Where(s => (string.IsNullOrEmpty(r.OpSetId) || s.Id == r.OpSetId)
                    && (string.IsNullOrEmpty(r.Order) || s.Order == r.Order) && (string.IsNullOrEmpty(r.Pos) || s.Pos == r.Pos))
                    .Select(db.ToOptionSet).ToList()
            }));
            app.MapPost("OptionSet/GetOptionSetList", (GetOptionSetListRequest r) =>
            {
                var sets = db.OptionSets.Where(s => s.McFamilyId == r.McFamilyId);
                return Results.Ok(new GetOptionSetListResponse { OptionSets = (r.SelectTop > 0 ? sets.Take(r.SelectTop) : sets).Select(db.ToOptionSet).ToList() });
            });
            app.MapPost("OptionSet/DeleteOptionSet", (DeleteOptionSetRequest r) =>
            {
                var set = db.OptionSet(r.OptionSetId);
                if (set == null) return Fail($"Option set {r.OptionSetId} is unknown.");
                if (set.WibuKey != null) return Fail($"Option set {r.OptionSetId} has been used.");
                db.OptionSets.Remove(set);
                return Done();
            });
            app.MapPost("OptionSet/GetOptionsByOptionSet", (GetOptionsByOptionSetRequest r) =>
            {
                var set = db.OptionSet(r.OptionSetId);
                if (set == null) return Results.NotFound();
                return Results.Ok(new GetOptionsByOptionSetResponse
                {
                    Options = db.OptionsOf(set.Options).Select(o => new OptionBasic { Id = o.Id, Nr = o.Nr, Name = o.Name }).ToList()
                });
            });
            app.MapPost("OptionSet/AddOptionsToOptionSet", (AddOptionsToOptionSetRequest r) => ChangeOptions(db, r.OptionSetId, r.OptionIds, true));
            app.MapPost("OptionSet/RemoveOptionsFromOptionSet", (RemoveOptionsFromOptionSetRequest r) => ChangeOptions(db, r.OptionSetId, r.OptionIds, false));
            app.MapPost("OptionSet/CreateOptionSet", (CreateOptionSetRequest r) =>
            {
                if (string.IsNullOrWhiteSpace(r.OpSetId) || db.OptionSet(r.OpSetId) != null) return Fail($"Option set {r.OpSetId} exists or has no id.");
                if (db.Family(r.McFamilyId) == null) return Fail($"Machine family {r.McFamilyId} is unknown.");
                if (db.KeyType(r.KeyTypeId)?.McFamilyId != r.McFamilyId) return Fail($"Key type {r.KeyTypeId} is not of machine family {r.McFamilyId}.");
                if (db.McType(r.McTypeId)?.McFamilyId != r.McFamilyId) return Fail($"Machine type {r.McTypeId} is not of machine family {r.McFamilyId}.");
                db.OptionSets.Add(new OptionSetRecord
                {
                    Id = r.OpSetId, Order = r.Order, Pos = r.Pos, UserId = r.UserId,
                    McTypeId = r.McTypeId, KeyTypeId = r.KeyTypeId, McFamilyId = r.McFamilyId
                });
                return Done();
            });
            app.MapPost("OptionSet/ChangeMcType", (ChangeMcTypeRequest r) =>
            {
                var set = db.OptionSet(r.OptionSetId);
                var mcType = db.McType(r.McTypeId);
                if (set == null || mcType == null) return Results.NotFound();
                if (mcType.McFamilyId != set.McFamilyId) return Results.BadRequest();
                set.McTypeId = mcType.Id;
                return Results.Ok(new { });
            });
            app.MapPost("OptionSet/AddOptionsToOptionsSetByKeyType", (AddOptionsToOptionsSetByKeyTypeRequest r) =>
            {
                var keyType = db.KeyType(r.KeyTypeId);
                if (keyType == null) return Results.NotFound();
                var result = ChangeOptions(db, r.OptionSetId, keyType.Options, true);
                if (result is IStatusCodeHttpResult { StatusCode: 200 }) db.OptionSet(r.OptionSetId).Comment = r.Comment;
                return result;
            });
        }

        /// <summary>Adds or removes options of a free option set; the options must be of its family.</summary>
        private static IResult ChangeOptions(Store db, string optionSetId, List<int> optionIds, bool add)
        {
            var set = db.OptionSet(optionSetId);
            if (set == null) return Results.NotFound();
            if (set.WibuKey != null) return Results.Conflict();
            optionIds ??= new();
            if (db.OptionsOf(optionIds).Count(o => o.McFamilyId == set.McFamilyId) != optionIds.Distinct().Count()) return Results.BadRequest();
            set.Options = add ? set.Options.Union(optionIds).ToList() : set.Options.Except(optionIds).ToList();
            return Results.Ok(new { });
        }

        private static void MapFamilies(WebApplication app, Store db)
        {
            app.MapGet("McFamily/GetMcFamilies", () => Results.Ok(new GetMcFamiliesResponse
            {
                McFamilies = db.McFamilies.Select(f => new McFamily { FldMcfId = f.Id, FldMcfName = f.Name }).ToList()
            }));
            app.MapPost("McFamily/GetMachineTypesByMcFamily", (GetMachineTypesByMcFamilyRequest r) => db.Family(r.McFamilyId) == null
                ? Results.NotFound()
                : Results.Ok(new GetMachineTypesByMcFamilyResponse { McTypes = db.McTypes.Where(t => t.McFamilyId == r.McFamilyId).ToList() }));
            app.MapPost("McFamily/GetKeyTypesByMcFamily", (GetKeyTypesByMcFamilyRequest r) => db.Family(r.McFamilyId) == null
                ? Results.NotFound()
                : Results.Ok(new GetKeyTypesByMcFamilyResponse { KeyTypes = db.KeyTypes.Where(t => t.McFamilyId == r.McFamilyId).Select(db.ToKeyType).ToList() }));
            app.MapPost("McFamily/GetOptionsByMcFamily", (GetOptionsByMcFamilyRequest r) => db.Family(r.McFamilyId) == null
                ? Results.NotFound()
                : Results.Ok(new GetOptionsByMcFamilyResponse
                {
                    Options = db.Options.Where(o => o.McFamilyId == r.McFamilyId && (r.IncludeNonVisible || o.Visible)).OrderBy(o => o.Nr).Select(Store.ToOption).ToList()
                }));
            app.MapPost("Option/UpdateOption", (UpdateOptionRequest r) =>
            {
                var option = db.Options.Find(o => o.Nr == r.Nr && o.McFamilyId == r.McFamilyId);
                if (option == null) return Results.NotFound();
                option.Name = r.NewName;
                option.Visible = r.Visible;
                option.Default = r.Default;
                return Results.Ok(new { });
            });
            app.MapPost("McType/Add", (AddMcTypeRequest r) =>
            {
                if (db.Family(r.McFamily) == null) return Results.NotFound();
                if (string.IsNullOrWhiteSpace(r.Name)) return Results.BadRequest();
                var mcType = new McType { Id = NextId(db.McTypes.Select(t => t.Id)), Name = r.Name, McFamilyId = r.McFamily };
                db.McTypes.Add(mcType);
                return Results.Ok(new AddMcTypeResponse { Id = mcType.Id });
            });
            app.MapPost("McType/Update", (UpdateMcTypeRequest r) =>
            {
                var mcType = db.McType(r.McTypeId);
                if (mcType == null) return Results.NotFound();
                if (string.IsNullOrWhiteSpace(r.NewName)) return Results.BadRequest();
                mcType.Name = r.NewName;
                return Results.Ok(new { });
            });
            app.MapPost("McType/Delete", (DeleteMcTypeRequest r) =>
            {
                var mcType = db.McType(r.McTypeId);
                if (mcType == null) return Results.NotFound();
                if (db.OptionSets.Exists(s => s.McTypeId == r.McTypeId)) return Results.Conflict();
                db.McTypes.Remove(mcType);
                return Results.Ok(new { });
            });
        }
    }
}

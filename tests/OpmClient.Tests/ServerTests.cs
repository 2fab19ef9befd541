/*
 * Calls the server's logging, user, option set, family and machine type endpoints through
 * RestConnectorFunctions, each test on a freshly started server. Replies follow two patterns: some
 * return an empty string on success and an error text otherwise, others carry Success and
 * ErrorMessage. A refused API key or a stopped server also gives a failed reply instead of an
 * exception.
 */
using LorviVia.utils;
using LorviVia.wibuKeyUtils;
using Xunit;

namespace OpmClient.Tests;

public class ServerTests : OpmTest
{
    [Fact]
    public void LogsAreWrittenExportedAndDeleted()
    {
        Assert.Equal("", RestConnectorFunctions.WriteLog(RestConnectorFunctions.CnSystem, "made-up entry").ResponseObject);
        // An unknown category returns an error text and the entry is not stored, as the export
        // below shows.
        Assert.NotEmpty(RestConnectorFunctions.WriteLog(99, "no such category").ResponseObject);
        Assert.Contains("made-up entry", RestConnectorFunctions.GetExportLog().ResponseObject);
        Assert.DoesNotContain("no such category", RestConnectorFunctions.GetExportLog().ResponseObject);
        Assert.Contains(RestConnectorFunctions.GetLogCategories().ResponseObject.LogCategories, c => c.Id == RestConnectorFunctions.CnSystem && c.Name == "System");
        // Only the entry written above comes back for the System category.
        Assert.Equal(new[] { "made-up entry" }, RestConnectorFunctions.ReadLog("", RestConnectorFunctions.CnSystem, true).ResponseObject.Logs.Select(l => l.Text));

        Assert.Equal("", RestConnectorFunctions.DeleteLog().ResponseObject);

        // DeleteLog empties the log, so the export is an empty string.
        Assert.Equal("", RestConnectorFunctions.GetExportLog().ResponseObject);
    }

    [Fact]
    public void UsersLogInAndGroupsGetForms()
    {
        var group = RestConnectorFunctions.CreateUserGroup("Service").ResponseObject.Id;
        Assert.Contains(RestConnectorFunctions.GetUserGroups().ResponseObject.UserGroups, g => g.Id == group && g.Name == "Service");
        var jane = RestConnectorFunctions.CreateUser("jane", "pw1", group, false).ResponseObject.UserId;
        // A second user with the same name is refused.
        Assert.False(RestConnectorFunctions.CreateUser("jane", "pw2", group, false).Success);
        Assert.Contains(RestConnectorFunctions.GetUsers().ResponseObject.Users, u => u.Id == jane && u.Name == "jane" && u.GroupId == group);
        Assert.Equal(jane, RestConnectorFunctions.Login("jane", "pw1").ResponseObject.UserId);
        Assert.False(RestConnectorFunctions.Login("jane", "pw2").Success);
        // A wrong current password returns an error text; the operator can still log in with the
        // old one afterwards.
        Assert.NotEmpty(RestConnectorFunctions.ChangePassword(1, "wrong", "new").ResponseObject);
        Assert.Equal(1, RestConnectorFunctions.Login("operator", "secret").ResponseObject.UserId);

        // Only the serial is set: rights are looked up by serial, and no connected key is needed.
        var operatorKey = new WibuKeyConnected { SerialText = "9-0000001" };
        Assert.True(RestConnectorFunctions.AddFormToUserGroup(1, new List<int> { 9 }).Success);
        Assert.Contains(9, RestConnectorFunctions.GetUserGroupRightsByKey(operatorKey).ResponseObject.Forms);
        Assert.True(RestConnectorFunctions.RemoveFormsFromUserGroup(1, new List<int> { 9 }).Success);
        // Removing form 9 brings the operator's group back to forms 1 to 4.
        Assert.Equal(new List<int> { 1, 2, 3, 4 }, RestConnectorFunctions.GetUserGroupRightsByKey(operatorKey).ResponseObject.Forms);
    }

    [Fact]
    public void OptionSetsAreCreatedFilledAndDeleted()
    {
        Assert.Equal("", RestConnectorFunctions.CreateOptionSet("T1", "O-1", "1", 2, 1, 10, 1).ResponseObject);
        // The new set is found through the O-1 value it was created with.
        Assert.Equal(new[] { "T1" }, RestConnectorFunctions.GetOptionSetExtended("", "O-1", "").ResponseObject.OptionSets.Select(s => s.FldOpsId));
        Assert.True(RestConnectorFunctions.AddOptionsToOptionSet("T1", new List<int> { 1, 2, 3 }).Success);
        // Value 11 is refused.
        Assert.False(RestConnectorFunctions.AddOptionsToOptionSet("T1", new List<int> { 11 }).Success);
        Assert.True(RestConnectorFunctions.RemoveOptionsFromOptionSet("T1", new List<int> { 2 }).Success);

        var options = RestConnectorFunctions.GetOptionsByOptionSet("T1").ResponseObject.Options;
        // The values passed are not option numbers: after removing 2, values 1 and 3 come back as
        // options 1 and 25.
        Assert.Equal(new[] { "1 Threading", "25 Remote service" }, options.Select(o => o.Nr + " " + o.Name));
        Assert.Equal("ACME Ltd", RestConnectorFunctions.GetOptionSet("T1").ResponseObject.OptionSet.FldUsrName);
        // An unknown set is a successful reply with a null OptionSet, while S2, listed for Lathes
        // in the next test, cannot be deleted and returns an error text.
        Assert.Null(RestConnectorFunctions.GetOptionSet("unknown").ResponseObject.OptionSet);
        Assert.NotEmpty(RestConnectorFunctions.DeleteOptionSet("S2").ResponseObject);

        Assert.Equal("", RestConnectorFunctions.DeleteOptionSet("T1").ResponseObject);

        Assert.Null(RestConnectorFunctions.GetOptionSet("T1").ResponseObject.OptionSet);
    }

    [Fact]
    public void FamiliesTypesOptionsAndMachineTypes()
    {
        var lathes = RestConnectorFunctions.GetMcFamilies().ResponseObject.McFamilies.Single(f => f.FldMcfName == "Lathes").FldMcfId;
        Assert.Equal(new[] { "Machine key" }, RestConnectorFunctions.GetKeyTypesByMcFamily(lathes).ResponseObject.KeyTypes.Select(t => t.FldKetName));
        // An unknown family is a failed reply rather than an empty list.
        Assert.False(RestConnectorFunctions.GetKeyTypesByMcFamily(99).Success);
        Assert.Equal(new[] { "S1", "S2" }, RestConnectorFunctions.GetOptionSetList(lathes, 0, new()).ResponseObject.OptionSets.Select(s => s.FldOpsId));

        Assert.True(RestConnectorFunctions.UpdateOption(25, lathes, "Teleservice", false, false).Success);
        // Option 25 is S1's second option, so the new name shows there.
        Assert.Equal("Teleservice", RestConnectorFunctions.GetOptionsByOptionSet("S1").ResponseObject.Options[1].Name);
        Assert.Equal(new[] { 1, 2 }, RestConnectorFunctions.GetOptionsByMcFamily(lathes, false).ResponseObject.Options.Select(o => o.Nr));
        // After the update option 25 is hidden: it is listed only when the flag asks for hidden
        // options, and then with Visible false.
        Assert.Contains(RestConnectorFunctions.GetOptionsByMcFamily(lathes, true).ResponseObject.Options, o => o.Nr == 25 && !o.Visible);

        var mcType = RestConnectorFunctions.AddMcType("L-400", lathes).ResponseObject.Id;
        Assert.Contains(RestConnectorFunctions.GetMachineTypesByMcFamily(lathes).ResponseObject.McTypes, t => t.Id == mcType && t.Name == "L-400");
        Assert.True(RestConnectorFunctions.UpdateMcType("L-400 S", mcType).Success);
        // Deleting type 1 fails; the new type can be deleted once, and a second delete fails since
        // it is gone.
        Assert.False(RestConnectorFunctions.DeleteMcType(1).Success);
        Assert.True(RestConnectorFunctions.DeleteMcType(mcType).Success);
        Assert.False(RestConnectorFunctions.DeleteMcType(mcType).Success);
    }

    [Fact]
    public void AWrongApiKeyOrNoServerIsAnErrorResponse()
    {
        // The client still sends its own API key, which this restarted server does not accept.
        StartServer("another-key");
        var refused = RestConnectorFunctions.GetMcFamilies();
        Assert.False(refused.Success);
        Assert.NotEmpty(refused.ErrorMessage);
        Assert.False(RestConnectorFunctions.DeleteKey("9-0000002").Success);

        // With no server at all the call fails without throwing, and the reply carries an error
        // message.
        StopServer();
        var unanswered = RestConnectorFunctions.GetKeyData(new WibuKeyConnected { SerialText = "9-0000002" });
        Assert.False(unanswered.Success);
        Assert.NotEmpty(unanswered.ErrorMessage);
    }
}

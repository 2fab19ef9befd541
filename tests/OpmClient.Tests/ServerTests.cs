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
        Assert.NotEmpty(RestConnectorFunctions.WriteLog(99, "no such category").ResponseObject);
        Assert.Contains("made-up entry", RestConnectorFunctions.GetExportLog().ResponseObject);
        Assert.DoesNotContain("no such category", RestConnectorFunctions.GetExportLog().ResponseObject);
        Assert.True(RestConnectorFunctions.GetLogCategories().Success);
        Assert.True(RestConnectorFunctions.ReadLog("", RestConnectorFunctions.CnSystem, true).Success);

        Assert.Equal("", RestConnectorFunctions.DeleteLog().ResponseObject);

        Assert.Equal("", RestConnectorFunctions.GetExportLog().ResponseObject);
    }

    [Fact]
    public void UsersLogInAndGroupsGetForms()
    {
        Assert.True(RestConnectorFunctions.CreateUser("jane", "pw1", 2, true).Success);
        Assert.False(RestConnectorFunctions.CreateUser("jane", "pw2", 2, true).Success);
        Assert.True(RestConnectorFunctions.Login("jane", "pw1").Success);
        Assert.False(RestConnectorFunctions.Login("jane", "pw2").Success);
        Assert.NotEmpty(RestConnectorFunctions.ChangePassword(1, "wrong", "new").ResponseObject);
        Assert.True(RestConnectorFunctions.Login("operator", "secret").Success);

        var operatorKey = new WibuKeyConnected { SerialText = "9-0000001" };
        Assert.True(RestConnectorFunctions.AddFormToUserGroup(1, new List<int> { 9 }).Success);
        Assert.Contains(9, RestConnectorFunctions.GetUserGroupRightsByKey(operatorKey).ResponseObject.Forms);
        Assert.True(RestConnectorFunctions.RemoveFormsFromUserGroup(1, new List<int> { 9 }).Success);
        Assert.Equal(new List<int> { 1, 2, 3, 4 }, RestConnectorFunctions.GetUserGroupRightsByKey(operatorKey).ResponseObject.Forms);
    }

    [Fact]
    public void OptionSetsAreCreatedFilledAndDeleted()
    {
        Assert.Equal("", RestConnectorFunctions.CreateOptionSet("T1", "O-1", "1", 2, 1, 10, 1).ResponseObject);
        Assert.True(RestConnectorFunctions.AddOptionsToOptionSet("T1", new List<int> { 1, 2, 3 }).Success);
        Assert.False(RestConnectorFunctions.AddOptionsToOptionSet("T1", new List<int> { 11 }).Success);
        Assert.True(RestConnectorFunctions.RemoveOptionsFromOptionSet("T1", new List<int> { 2 }).Success);

        var options = RestConnectorFunctions.GetOptionsByOptionSet("T1").ResponseObject.Options;
        Assert.Equal(new[] { "1 Threading", "25 Remote service" }, options.Select(o => o.Nr + " " + o.Name));
        Assert.Equal("ACME Ltd", RestConnectorFunctions.GetOptionSet("T1").ResponseObject.OptionSet.FldUsrName);
        Assert.Null(RestConnectorFunctions.GetOptionSet("unknown").ResponseObject.OptionSet);
        Assert.NotEmpty(RestConnectorFunctions.DeleteOptionSet("S2").ResponseObject);

        Assert.Equal("", RestConnectorFunctions.DeleteOptionSet("T1").ResponseObject);

        Assert.Null(RestConnectorFunctions.GetOptionSet("T1").ResponseObject.OptionSet);
    }

    [Fact]
    public void FamiliesTypesOptionsAndMachineTypes()
    {
        Assert.True(RestConnectorFunctions.GetMcFamilies().Success);
        Assert.True(RestConnectorFunctions.GetKeyTypesByMcFamily(1).Success);
        Assert.False(RestConnectorFunctions.GetKeyTypesByMcFamily(99).Success);
        Assert.True(RestConnectorFunctions.GetMachineTypesByMcFamily(1).Success);
        Assert.True(RestConnectorFunctions.GetOptionsByMcFamily(1, true).Success);

        Assert.True(RestConnectorFunctions.UpdateOption(25, 1, "Teleservice", true, false).Success);
        Assert.Equal("Teleservice", RestConnectorFunctions.GetOptionsByOptionSet("S1").ResponseObject.Options[1].Name);

        Assert.True(RestConnectorFunctions.AddMcType("L-400", 1).Success);
        Assert.True(RestConnectorFunctions.UpdateMcType("L-400 S", 3).Success);
        Assert.False(RestConnectorFunctions.DeleteMcType(1).Success);
        Assert.True(RestConnectorFunctions.DeleteMcType(3).Success);
        Assert.False(RestConnectorFunctions.DeleteMcType(3).Success);
    }

    [Fact]
    public void AWrongApiKeyOrNoServerIsAnErrorResponse()
    {
        StartServer("another-key");
        var refused = RestConnectorFunctions.GetMcFamilies();
        Assert.False(refused.Success);
        Assert.NotEmpty(refused.ErrorMessage);

        StopServer();
        var unanswered = RestConnectorFunctions.GetKeyData(new WibuKeyConnected { SerialText = "9-0000002" });
        Assert.False(unanswered.Success);
        Assert.NotEmpty(unanswered.ErrorMessage);
    }
}

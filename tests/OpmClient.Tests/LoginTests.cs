/*
 * Checks what GetUserGroupRightsByKey returns for a loaded key: the user and the form numbers of
 * its group, or no user for a serial the server does not know.
 */
using LorviVia.utils;
using LorviVia.wibuKeyUtils;
using Xunit;

namespace OpmClient.Tests;

public class LoginTests : OpmTest
{
    [Fact]
    public void TheOperatorsKeyGivesTheUserAndTheFourMenuItems()
    {
        Connect("9-0000001 1=893:C00000");

        Assert.Null(WibuKeyHandler.Load(1));
        var rights = RestConnectorFunctions.GetUserGroupRightsByKey(WibuKeyHandler.GetActiveKey1());

        Assert.True(rights.Success);
        Assert.Equal(1, rights.ResponseObject.UserId);
        Assert.Equal("operator", rights.ResponseObject.UserName);
        // The operator's forms are every Menu value, as ints in the order Enum.GetValues gives
        // them.
        Assert.Equal(Enum.GetValues<Menu>().Select(m => (int)m), rights.ResponseObject.Forms);
    }

    [Fact]
    public void AKeyTheServerDoesNotKnowHasNoUser()
    {
        Connect("9-0000002 1=893:A00000 2=893:000003");

        Assert.Null(WibuKeyHandler.Load(1));
        var rights = RestConnectorFunctions.GetUserGroupRightsByKey(WibuKeyHandler.GetActiveKey1());

        Assert.True(rights.Success);
        // An unknown key is still a successful reply, with UserId null.
        Assert.Null(rights.ResponseObject.UserId);
    }
}

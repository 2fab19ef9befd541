/*
 * Replays the server-and-key workflows end to end: a key is loaded from the connected boxes, read
 * (evaluated and compared, which also stores its context on the server), changed on the server,
 * reloaded with LoadAndCompareSerial to make sure the same keys are still present, and then burned
 * with the updates the server computes. Each test then reloads the key and checks its context and
 * that a new comparison finds no differences.
 */
using LorviVia.utils;
using LorviVia.wibuKeyUtils;
using OpmDataObjects.Responses;
using OpmDataObjects.SharedObjects;
using Xunit;

namespace OpmClient.Tests;

/// <summary>
/// The calls of the panels AddOptionSetToKey, DisplayKeyContent and MoveOptions, in their order.
/// </summary>
public class KeyJobTests : OpmTest
{
    /// <summary>ReadKey: the key's content evaluated and compared with the server.</summary>
    private static (WibuKeyInfo Info, CompareKeyResponse Compare) Read(WibuKeyConnected key)
    {
        // Evaluation must come back without an error before its result is passed on to the
        // comparison.
        var info = RestConnectorFunctions.EvaluateKeyContent(key.ContextData).ResponseObject.WibuKeyInfo;
        Assert.Null(info.Error);
        return (info, RestConnectorFunctions.GetCompareKey(key, info).ResponseObject);
    }

    /// <summary>Burning: the server's updates written to key nKey; a delete writes only the first.</summary>
    private static void Burn(WibuKeyConnected key, int nKey, bool delete = false)
    {
        Assert.Null(RestConnectorFunctions.EvaluateKeyContent(key.ContextData).ResponseObject.WibuKeyInfo.Error);
        // The update is computed from the serial alone, from the state the server holds for that
        // key.
        var reburn = RestConnectorFunctions.CalculateKeyUpdate(key.SerialText).ResponseObject.WibuKeyReburnObject;
        Assert.Null(reburn.Error);
        reburn.ConvertRemoteUpdatesFromBase64();
        // Each write must return null; the updates go to the key in the order 1, 2, 3.
        Assert.Null(WibuKeyUtil.Update_Key(reburn.RemoteUpdate1, nKey));
        if (delete) return;
        Assert.Null(WibuKeyUtil.Update_Key(reburn.RemoteUpdate2, nKey));
        Assert.Null(WibuKeyUtil.Update_Key(reburn.RemoteUpdate3, nKey));
    }

    [Fact]
    public void AddOptionSetToAnEmptyKey()
    {
        Connect("9-0000009 1=893:A00000");
        Assert.Null(RestConnectorFunctions.GetOptionSet("S1").ResponseObject.OptionSet.FldWbxId);
        Assert.Null(WibuKeyHandler.Load(1));
        // Before the first read the server has no context for the key; the comparison inside Read
        // is what stores it, as the next assertion shows.
        Assert.Null(RestConnectorFunctions.GetKeyContext(WibuKeyHandler.GetActiveKey1()).ResponseObject.RemoteContext);
        Read(WibuKeyHandler.GetActiveKey1());
        Assert.Equal("9-0000009 1=893:A00000", RestConnectorFunctions.GetKeyContext(WibuKeyHandler.GetActiveKey1()).ResponseObject.RemoteContext);
        Assert.Null(RestConnectorFunctions.GetKeyData(WibuKeyHandler.GetActiveKey1()).ResponseObject.KeyData);

        // An empty string is the success reply; the second add of S1 at the end of the test is
        // refused.
        Assert.Equal("", RestConnectorFunctions.GetAddOptionSetToKey("9-0000009", "S1", "123456").ResponseObject);
        // Null here means the same serial is still connected before burning.
        Assert.Null(WibuKeyHandler.LoadAndCompareSerial(1));
        Burn(WibuKeyHandler.GetActiveKey1(), 1);

        Assert.Null(WibuKeyHandler.Load(1));
        var key = WibuKeyHandler.GetActiveKey1();
        // The burn added slots 2 and 3, each 000001, which read as options 1 (slot 2, bit 0) and
        // 25 (slot 3, bit 0).
        Assert.Equal("9-0000009 1=893:A00000 2=893:000001 3=893:000001", key.ContextData);
        var (info, compare) = Read(key);
        Assert.Equal(new List<int> { 1, 25 }, info.GetActiveOptionNr());
        Assert.Null(compare.KeyData);
        var keyData = RestConnectorFunctions.GetKeyData(key).ResponseObject.KeyData;
        Assert.Equal(("Lathes", "Machine key", "ACME Ltd", "123456"), (keyData.McFamilyName, keyData.KeyTypeName, keyData.UserName, keyData.McSerialNo));
        Assert.Equal(10, RestConnectorFunctions.GetKeyType(key).ResponseObject.KeyTypeId);
        Assert.Contains("has been used", RestConnectorFunctions.GetAddOptionSetToKey("9-0000009", "S1", "123456").ResponseObject);
    }

    [Fact]
    public void ReburnBringsADifferingKeyToTheServersState()
    {
        Connect("9-0000002 1=893:A00000 2=893:000001 5=893:000010");
        Assert.Null(WibuKeyHandler.Load(1));
        var differences = Read(WibuKeyHandler.GetActiveKey1()).Compare.KeyData;
        // Slot 5 value 0x10 has bit 4 set, giving option 3 × 24 + 4 + 1 = 77, which the server
        // lacks; option 2 is the server's only option absent from the key.
        Assert.Equal(new List<int> { 2 }, differences.OptionsAdditionalInDb);
        Assert.Equal(new List<int> { 77 }, differences.OptionsMissingFromDb);

        Assert.Null(WibuKeyHandler.LoadAndCompareSerial(1));
        Read(WibuKeyHandler.GetActiveKey1());
        Burn(WibuKeyHandler.GetActiveKey1(), 1);

        Assert.Null(WibuKeyHandler.Load(1));
        // The burn sets slot 2 to the server's value and removes slot 5.
        Assert.Equal("9-0000002 1=893:A00000 2=893:000003", WibuKeyHandler.GetActiveKey1().ContextData);
        Assert.Null(Read(WibuKeyHandler.GetActiveKey1()).Compare.KeyData);
    }

    [Fact]
    public void DeleteLeavesOnlyTheHeaderEntry()
    {
        Connect("9-0000003 1=893:A00000 3=893:000001");
        Assert.Null(WibuKeyHandler.LoadAndCompareSerial(1));
        Read(WibuKeyHandler.GetActiveKey1());

        Assert.Equal("", RestConnectorFunctions.DeleteKey("9-0000003").ResponseObject);
        // After DeleteKey only the first update is written, leaving slot 1 as the key's only
        // entry.
        Burn(WibuKeyHandler.GetActiveKey1(), 1, delete: true);

        Assert.Equal(new[] { "9-0000003 1=893:A00000" }, Connected());
        Assert.Null(WibuKeyHandler.Load(1));
        Assert.Null(Read(WibuKeyHandler.GetActiveKey1()).Compare.KeyData);
        Assert.Null(RestConnectorFunctions.GetKeyData(WibuKeyHandler.GetActiveKey1()).ResponseObject.KeyData);
    }

    [Fact]
    public void MoveOptionsFromKeyOneToKeyTwo()
    {
        Connect("9-0000002 1=893:A00000 2=893:000003", "9-0000003 1=893:A00000 3=893:000001");
        Assert.Null(WibuKeyHandler.Load(2));
        var key1 = WibuKeyHandler.GetActiveKey1();
        var key2 = WibuKeyHandler.GetActiveKey2();
        Assert.Null(Read(key1).Compare.KeyData);
        Assert.Null(Read(key2).Compare.KeyData);
        // Both keys are of the same key type, checked before the move.
        Assert.Equal(RestConnectorFunctions.GetKeyType(key1).ResponseObject.KeyTypeId, RestConnectorFunctions.GetKeyType(key2).ResponseObject.KeyTypeId);
        // Moves are given option Ids, not numbers, so option 2's Id is looked up from key1's
        // options.
        var liveTooling = RestConnectorFunctions.GetOptionsByKey(key1, true).ResponseObject.Options.Single(o => o.Nr == 2).Id;

        Assert.True(RestConnectorFunctions.GetMoveOptions(key1.SerialText, key2.SerialText, 0, new List<int> { liveTooling }).ResponseObject.Success);
        Assert.Null(WibuKeyHandler.LoadAndCompareSerial(2));
        Burn(WibuKeyHandler.GetActiveKey1(), 1);
        // Each key is burned into its own box, 1 and 2.
        Burn(WibuKeyHandler.GetActiveKey2(), 2);

        Assert.Null(WibuKeyHandler.Load(2));
        Assert.Equal(new List<int> { 1 }, Read(WibuKeyHandler.GetActiveKey1()).Info.GetActiveOptionNr());
        Assert.Equal(new List<int> { 2, 25 }, Read(WibuKeyHandler.GetActiveKey2()).Info.GetActiveOptionNr());
        // Repeating the move fails, since key1 no longer holds option 2.
        Assert.False(RestConnectorFunctions.GetMoveOptions(key1.SerialText, key2.SerialText, 0, new List<int> { liveTooling }).ResponseObject.Success);
    }

    [Fact]
    public void ACustomerKeyOpensNoAdminPanelAndIsLogged()
    {
        Connect("9-0000002 1=893:A00000 2=893:000003");

        // The check runs on box 1 without a prior Load, and the denial is logged with the key's
        // serial.
        Assert.False(WibuKeyUtilAdmin.CheckAdminKey(1));

        Assert.Contains("Administrator access denied! (Key:9-0000002)", RestConnectorFunctions.GetExportLog().ResponseObject);
    }
}

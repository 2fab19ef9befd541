/*
 * Drives WibuKeyHandler and WibuKeyUtil against boxes written by Connect, each described by a
 * context text. Load(n) returns null when n keys were read and otherwise a message naming the
 * fault, while keeping what it could read. LoadAndCompareSerial also checks the serial against the
 * one loaded before, and Update_Key writes a context into box n.
 */
using LorviVia.wibuKeyUtils;
using Xunit;

namespace OpmClient.Tests;

public class KeyDeviceTests : OpmTest
{
    [Fact]
    public void LoadReadsTheFirstKey()
    {
        Connect("9-0000005 1=893:A00000 2=893:000003");

        Assert.True(WibuKeyUtil.IsWibuRuntimeInstalled());
        // Null from Load means success; the active key keeps the serial and the whole context text
        // of the first box.
        Assert.Null(WibuKeyHandler.Load(1));
        Assert.Equal("9-0000005", WibuKeyHandler.GetActiveKey1().SerialText);
        Assert.Equal("9-0000005 1=893:A00000 2=893:000003", WibuKeyHandler.GetActiveKey1().ContextData);
        Assert.False(WibuKeyHandler.HasActiveKey2());
    }

    [Fact]
    public void LoadReportsWhatMakesAKeyUnusable()
    {
        Assert.Equal("No key has been connected!", WibuKeyHandler.Load(1));
        Assert.False(WibuKeyHandler.HasActiveKey1());

        Connect("9-0000005 1=893:A00001");
        // With the slot-1 entry changed from A00000 to A00001, the first key is reported invalid.
        Assert.Equal("The first connected key is not valid!", WibuKeyHandler.Load(1));

        Connect("9-0000005 1=893:512345 2=894:000001");
        // A slot with firmcode 894 instead of 893 is named in the message, and the key does not
        // become active.
        Assert.Equal("The first connected key is not valid (wrong firmcode:894)!", WibuKeyHandler.Load(1));
        Assert.False(WibuKeyHandler.HasActiveKey1());

        Connect("9-0000005 1=893:C00000");
        // Asking for two keys when only one is connected still loads the first one.
        Assert.Equal("Only one key has been connected (9-0000005)!", WibuKeyHandler.Load(2));
        Assert.Equal("9-0000005", WibuKeyHandler.GetActiveKey1().SerialText);
        Assert.False(WibuKeyHandler.HasActiveKey2());
    }

    [Fact]
    public void LoadOfTwoKeysReadsTheSecondBox()
    {
        Connect("9-0000005 1=893:A00000 2=893:000001", "9-0000006 1=893:A00000 3=893:000002");

        Assert.Null(WibuKeyHandler.Load(2));

        Assert.Equal("9-0000005 1=893:A00000 2=893:000001", WibuKeyHandler.GetActiveKey1().ContextData);
        Assert.Equal("9-0000006", WibuKeyHandler.GetActiveKey2().SerialText);
        Assert.Equal("9-0000006 1=893:A00000 3=893:000002", WibuKeyHandler.GetActiveKey2().ContextData);
    }

    [Fact]
    public void LoadAndCompareSerialReportsAnotherKey()
    {
        Connect("9-0000005 1=893:A00000");
        Assert.Null(WibuKeyHandler.LoadAndCompareSerial(1));

        Connect("9-0000006 1=893:A00000");

        // The second call compares against the serial stored by the first, so a swapped key is
        // reported even though it is valid.
        Assert.Equal("Key1 changed! Press Read to continue.", WibuKeyHandler.LoadAndCompareSerial(1));
    }

    [Fact]
    public void UpdateKeyWritesOnlyTheChosenBox()
    {
        Connect("9-0000005 1=893:A00000 2=893:000001", "9-0000006 1=893:A00000 2=893:000001");

        // The second update's "3=-" removes slot 3 again, so box 2 ends with only slot 2 changed.
        Assert.Null(WibuKeyUtil.Update_Key("9-0000006 2=893:000006 3=893:000001", 2));
        Assert.Null(WibuKeyUtil.Update_Key("9-0000006 3=-", 2));

        Assert.Equal(new[] { "9-0000005 1=893:A00000 2=893:000001", "9-0000006 1=893:A00000 2=893:000006" }, Connected());
        // An update whose serial is not that of box 2 is refused, and box 1 is left unchanged.
        Assert.StartsWith("Error modify: ", WibuKeyUtil.Update_Key("9-0000005 2=-", 2));
        Assert.Equal("9-0000005 1=893:A00000 2=893:000001", Connected()[0]);
    }
}

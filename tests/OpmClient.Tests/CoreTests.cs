/*
 * Checks client pieces that need no server or key device: how a response dispatches to its success
 * or error callback, how the JSON reader treats empty and null bodies, in-place Base64 decoding of
 * the three reburn updates, and how option numbers are read from the bits of the option code
 * slots.
 */
using System.Text;
using LorviVia.utils;
using OpmDataObjects.Responses;
using OpmDataObjects.SharedObjects;
using Xunit;

namespace OpmClient.Tests;

public class CoreTests
{
    [Fact]
    public void ProcessRunsExactlyTheCallbackOfItsBranch()
    {
        var calls = new List<string>();
        Action<string> success = r => calls.Add("success " + r);
        Action<string> error = r => calls.Add("error " + r);

        new RequestConnectorFunctionResponse<string> { Success = true, ResponseObject = "a", SuccessAction = success, ErrorAction = error }.Process();
        new RequestConnectorFunctionResponse<string> { Success = false, ResponseObject = "b", SuccessAction = success, ErrorAction = error }.Process();
        // A failed response with no ErrorAction set runs nothing and throws nothing, so the list
        // keeps only the first two entries.
        new RequestConnectorFunctionResponse<string> { Success = false, SuccessAction = success }.Process();

        Assert.Equal(new[] { "success a", "error b" }, calls);
    }

    /// <summary>
    /// Both an empty body and the JSON literal null end in a NullReferenceException rather than a
    /// null result.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("null")]
    public void DeserializeObjectRejectsAnEmptyBodyAndNull(string body)
        => Assert.Throws<NullReferenceException>(() => RestConnectorFunctions.DeserializeObject<GetKeyTypeResponse>(body));

    [Fact]
    public void ConvertRemoteUpdatesFromBase64DecodesEachUpdate()
    {
        string Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        var reburn = new WibuKeyReburnObject
        {
            RemoteUpdate1 = Encode("9-1 1=893:A00000 2=-"),
            RemoteUpdate2 = Encode("9-1 2=893:000003"),
            RemoteUpdate3 = Encode("9-1")
        };

        // Each of the three fields is replaced in place with its decoded UTF-8 text.
        reburn.ConvertRemoteUpdatesFromBase64();

        Assert.Equal(new[] { "9-1 1=893:A00000 2=-", "9-1 2=893:000003", "9-1" }, new[] { reburn.RemoteUpdate1, reburn.RemoteUpdate2, reburn.RemoteUpdate3 });
    }

    [Fact]
    public void GetActiveOptionNrReadsTheBitsOfEachSlot()
    {
        // Slot 2: bits 0, 2 and 23; slot 3: bit 0; slot 4 empty; slot 5: bit 1.
        var info = new WibuKeyInfo { OptionCodes = new[] { 0x800005, 0x000001, 0, 0x000002 } };

        // Option number = 24 × array index + bit + 1: index 0 gives 1, 3 and 24; index 1 bit 0
        // gives 25; index 3 bit 1 gives 3 × 24 + 2 = 74.
        Assert.Equal(new List<int> { 1, 3, 24, 25, 74 }, info.GetActiveOptionNr());
    }
}

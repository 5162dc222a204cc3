/*
 * Tests the sign-in handshake, the token check and IMEI validation, plus one smoke call into each
 * service. Failures come in two forms, and the tests keep them apart. Input problems answer 200
 * with a ResultCode, read through Call. A bad hash or token answers 500 with a Message, read
 * through Send.
 */
using Xunit;
using static SelvaRia.PublicSafety.MobileResponder.Tests.Api;

namespace SelvaRia.PublicSafety.MobileResponder.Tests;

public class SecurityTests
{
    [Fact]
    public async Task EachOfTheSevenServicesAnswers()
    {
        string token = await SignIn();
        // Empty bodies sent without a token to these three calls give ResultCode 1.
        Assert.Equal(1, (int)(await Call("Security/Authenticate", new { }))["ResultCode"]);
        Assert.Equal(1, (int)(await Call("Common/ValidateIMEI", new { }))["ResultCode"]);
        Assert.Equal(1, (int)(await Call("Credentials/Logon", new { }))["ResultCode"]);
        Assert.Equal("1001", (string)(await Call("Events/GetEventById", new { agencyEventId = "1001" }, token))["Data"]["Id"]);
        // This form call works without a token and returns fixed text.
        Assert.Equal("Teste OK", (string)(await Call("FormHandler/TestFormPassing", new { form = new { } }))["Data"]);
        // A blank plate counts as no input and gives ResultCode 5.
        Assert.Equal(5, (int)(await Call("Inquiry/FindVehicle", new { plate = " " }, token))["ResultCode"]);
        Assert.Equal("Token inválido", (string)(await Send("Units/GetUnit", new { })).Body["Message"]);
    }

    [Fact]
    public async Task AuthenticateReturnsTokenAndConfiguration()
    {
        var result = await Call("Security/Authenticate", SignInBody());
        Assert.Equal(0, (int)result["ResultCode"]);
        Assert.False(string.IsNullOrEmpty((string)result["Data"]["Token"]));
        var configuration = result["Data"]["Configuration"];
        // One value is checked from each configuration block, not the whole object.
        Assert.Equal(-23.35, (double)configuration["BoundsConstraint"]["Top"]);
        Assert.Equal(18, (int)configuration["MaxZoom"]);
        Assert.Equal(-46.6333, (double)configuration["StartLocation"]["Longitude"]);
        Assert.Equal("Atendido", (string)configuration["CloseEventDispositionCodes"][0]["Description"]);
        Assert.Equal("AVR", (string)configuration["ReturnEventReasons"][0]["Code"]);
        Assert.Equal(3, configuration["OutOfServiceCodes"].AsArray().Count);
        Assert.Equal(30, (int)configuration["RequestUpdatesInterval"]);
        Assert.Equal(60, (int)configuration["TrackerInterval"]);
        Assert.StartsWith("https://", (string)configuration["TilesUrl"]);
    }

    [Fact]
    public async Task AnotherVersionGetsUpdateRequired()
    {
        // The hash is valid for version 2.0, so the refusal comes from the version check:
        // ResultCode 6, the current version at the start of the Message, and no Data.
        var result = await Call("Security/Authenticate", SignInBody("2.0"));
        Assert.Equal(6, (int)result["ResultCode"]);
        Assert.StartsWith("Nova versão: 2.1;", (string)result["Message"]);
        Assert.Null(result["Data"]);
    }

    [Fact]
    public async Task WrongHashIsRefused()
    {
        // A 64-character hash that doesn't match gives a 500 with a Message, not a ResultCode.
        var (status, body) = await Send("Security/Authenticate", SignInBody(hash: new string('0', 64)));
        Assert.Equal(500, status);
        Assert.Equal("Hash inválido", (string)body["Message"]);
    }

    [Fact]
    public async Task EmptyInputGetsDataFormatError()
    {
        // An empty nonce together with a wrong hash gives code 1, not the hash error, so the
        // empty-field check runs first.
        var result = await Call("Security/Authenticate", new { application = "MobileResponder", versionId = "2.1", nonce = "", hash = "00" });
        Assert.Equal(1, (int)result["ResultCode"]);
    }

    [Fact]
    public async Task TokenOpensSessionAndUnknownTokenIsRefused()
    {
        Assert.Equal(0, (int)(await Call("Common/Update", new { }, await SignIn()))["ResultCode"]);
        // A random 32-character hex token that the server never issued.
        var (status, body) = await Send("Common/Update", new { }, Guid.NewGuid().ToString("N"));
        Assert.Equal(500, status);
        Assert.Equal("Token inválido", (string)body["Message"]);
    }

    [Fact]
    public async Task ValidateImei()
    {
        // A 15-digit value passes, and an empty one gives code 1.
        Assert.Equal(0, (int)(await Call("Common/ValidateIMEI", new { imei = "356938035643801" }))["ResultCode"]);
        Assert.Equal(1, (int)(await Call("Common/ValidateIMEI", new { imei = "" }))["ResultCode"]);
    }
}

/*
 * Exercises unit sessions: IMEI lookup, logon and its refusals, user and password changes, logoff,
 * status calls, position-based unit lists, destination lists and messages. Logon binds a SignIn
 * token to a unit, and later calls on that token act on that unit. Several sessions may share one
 * unit, and Common/Update drains each session's queued messages. Some tests change data for the
 * rest of the run, such as a password, so they expect freshly seeded data.
 */
using Xunit;
using static SelvaRia.PublicSafety.MobileResponder.Tests.Api;

namespace SelvaRia.PublicSafety.MobileResponder.Tests;

/// <summary>
/// The Common, Credentials and Units services; each test works on seed units of its own.
/// </summary>
public class UnitSessionTests
{
    [Fact]
    public async Task GetUnitByImei()
    {
        // A known IMEI gives the unit id as Data, an unknown one gives code 2 and an empty one
        // code 1, all without a token.
        Assert.Equal("USA03", (string)(await Call("Common/getUnitByIMEI", new { imei = "356938035643803" }))["Data"]);
        Assert.Equal(2, (int)(await Call("Common/getUnitByIMEI", new { imei = "000" }))["ResultCode"]);
        Assert.Equal(1, (int)(await Call("Common/getUnitByIMEI", new { imei = "" }))["ResultCode"]);
    }

    [Fact]
    public async Task LogonReturnsUnitAndAgainOnTheSameToken()
    {
        string token = await SignIn();
        // The second logon on the same token must succeed with the same reply.
        for (int i = 0; i < 2; i++)
        {
            var result = await Call("Credentials/Logon", LogonBody("joao", "USA01"), token);
            Assert.Equal(0, (int)result["ResultCode"]);
            Assert.Equal("USA01", (string)result["Data"]["Id"]);
            Assert.Equal("AVAILABLE", (string)result["Data"]["Status"]);
            // Crew comes from the user record, and Phone from the logon body.
            Assert.Equal("João Silva", (string)result["Data"]["Crew"]);
            Assert.Equal("11999990000", (string)result["Data"]["Phone"]);
        }
    }

    [Fact]
    public async Task RefusedLogonChangesNothing()
    {
        string token = await SignIn();
        // Code 7 covers both a wrong password and an unknown user, and code 2 an unknown unit.
        Assert.Equal(7, (int)(await Call("Credentials/Logon", LogonBody("joao", "USA01", "errada"), token))["ResultCode"]);
        Assert.Equal(7, (int)(await Call("Credentials/Logon", LogonBody("ninguem", "USA01"), token))["ResultCode"]);
        Assert.Equal(2, (int)(await Call("Credentials/Logon", LogonBody("joao", "USA99"), token))["ResultCode"]);
        // After only refused logons the token has no unit, so GetUnit fails with 500.
        Assert.Equal(500, (await Send("Units/GetUnit", new { }, token)).Status);
    }

    [Fact]
    public async Task ChangeUserTakesOverTheUnit()
    {
        string token = await LogOn("joao", "USA03");
        await Call("Units/Enroute", new { comments = "a caminho" }, token);
        var result = await Call("Credentials/ChangeUser", LogonBody("maria", "USA03"), token);
        Assert.Equal("Maria Souza", (string)result["Data"]["Crew"]);
        // The status set before the switch survives; only the crew changes.
        Assert.Equal("ENROUTE", (string)result["Data"]["Status"]);
        // The new user is still checked against their password.
        Assert.Equal(7, (int)(await Call("Credentials/ChangeUser", LogonBody("pedro", "USA03", "errada"), token))["ResultCode"]);
    }

    [Fact]
    public async Task ChangePasswordNeedsTheCurrentOneAndSetsTheNewOne()
    {
        string token = await LogOn("carla", "USA10");
        Assert.Equal(7, (int)(await Call("Credentials/ChangePassword", new { password = "errada", newPassword = "4321" }, token))["ResultCode"]);
        Assert.Equal(0, (int)(await Call("Credentials/ChangePassword", new { password = "1234", newPassword = "4321" }, token))["ResultCode"]);
        string other = await SignIn();
        // A fresh session proves the change was stored: the old password now fails and the new one
        // works.
        Assert.Equal(7, (int)(await Call("Credentials/Logon", LogonBody("carla", "USA10"), other))["ResultCode"]);
        Assert.Equal(0, (int)(await Call("Credentials/Logon", LogonBody("carla", "USA10", "4321"), other))["ResultCode"]);
    }

    [Fact]
    public async Task LogoffRecordsMileageAndEndsTheSession()
    {
        string token = await LogOn("joao", "USA02");
        // A second session on the same unit, used to read the unit after the first session logs
        // off.
        string crewmate = await LogOn("ana", "USA02");
        await Call("Credentials/Logoff", new { mileage = 1234 }, token);
        var unit = await Unit(crewmate);
        Assert.Equal("PENDING_MOBILE", (string)unit["Status"]);
        // The mileage becomes the unit's comment, and the unit turns PENDING_MOBILE and logged off
        // even though this other session is still open.
        Assert.Equal("Quilometragem: 1234", (string)unit["Comment"]);
        Assert.False((bool)unit["LoggedOn"]);
        // The logged-off token itself is no longer valid.
        Assert.Equal("Token inválido", (string)(await Send("Units/GetUnit", new { }, token)).Body["Message"]);
    }

    [Fact]
    public async Task EachStatusCallSetsItsStatusWithTheComment()
    {
        string token = await LogOn("joao", "USA04");
        var statuses = new Dictionary<string, string>
        {
            ["Acknowledge"] = "ACKNOWLEDGED", ["Enroute"] = "ENROUTE", ["Arrive"] = "ARRIVED", ["Transport"] = "TRANSPORTING",
            ["TransportArrive"] = "TRANSPORT_ARRIVED", ["TransArrive2"] = "TRANSPORT_ARRIVED_2", ["Available"] = "AVAILABLE",
            ["Redirect"] = "REDIRECTED", ["IntoService"] = "IN_SERVICE", ["OutOfService"] = "OUT_OF_SERVICE", ["Emergency"] = "EMERGENCY"
        };
        // Each call's effect is checked before the next call overwrites it.
        foreach (var (operation, status) in statuses)
        {
            await Call("Units/" + operation, new { code = "MAN", comments = operation }, token);
            var unit = await Unit(token);
            Assert.Equal(status, (string)unit["Status"]);
            // Every call stores its comment except Emergency, which leaves Comment null.
            Assert.Equal(operation == "Emergency" ? null : operation, (string)unit["Comment"]);
            // Only OutOfService keeps the code; every other call, Emergency included, leaves
            // StatusCode null.
            Assert.Equal(operation == "OutOfService" ? "MAN" : null, (string)unit["StatusCode"]);
        }
    }

    [Fact]
    public async Task ActiveUnitsAreTheLoggedOnOnesWithinTheRadius()
    {
        string token = await LogOn("joao", "USA07");
        // USA07 is the centre, on the same longitude as USA08, which is 0.01 degree (about 1.1 km)
        // away, and USA11, which is 0.40 degree (about 44 km) away.
        await Call("Common/UpdateTracker", new { latitude = -22.90, longitude = -43.20 }, token);
        await Call("Common/UpdateTracker", new { latitude = -22.91, longitude = -43.20 }, await LogOn("joao", "USA08"));
        await Call("Common/UpdateTracker", new { latitude = -22.50, longitude = -43.20 }, await LogOn("joao", "USA11"));
        Assert.Equal(-22.90, (double)(await Unit(token))["Latitude"]);
        var units = (await Call("Units/GetActiveUnits", new { }, token))["Data"].AsArray().Select(u => (string)u["Id"]).ToList();
        Assert.Contains("USA08", units);
        Assert.DoesNotContain("USA11", units);
        // The calling unit is left out of its own list.
        Assert.DoesNotContain("USA07", units);
    }

    [Fact]
    public async Task DestinationListsAndABadType()
    {
        string token = await LogOn("joao", "USA01");
        async Task<List<string>> List(string type) => (await Call("Common/GetDestinationList", new { destinationType = type }, token))["Data"]
            .AsArray().Select(d => (string)d["Type"] + ":" + (string)d["Id"]).ToList();
        Assert.Contains("PERSON:maria", await List("PERSON"));
        // Not every user is a PERSON destination: one seed user appears and another doesn't.
        Assert.DoesNotContain("PERSON:rocha", await List("PERSON"));
        Assert.Contains("TERMINAL:USA12", await List("TERMINAL"));
        Assert.Equal(["GROUP:G-NORTE", "GROUP:G-SUL"], await List("GROUP"));
        // An unsupported type gives a non-200 error with a Message, not an empty list.
        Assert.Equal("Tipo não informado", (string)(await Send("Common/GetDestinationList", new { destinationType = "UNIT" }, token)).Body["Message"]);
    }

    [Fact]
    public async Task MessagesReachPersonTerminalAndEachGroupMemberOnce()
    {
        string sender = await LogOn("joao", "USA09");
        string usa05 = await LogOn("pedro", "USA05"), usa06 = await LogOn("joao", "USA06");
        async Task<List<string>> Updates(string token) => (await Call("Common/Update", new { }, token))["Data"]
            .AsArray().Select(a => (string)a["ActionType"] + ":" + (string)a["Subject"]).ToList();
        object Message(string subject, params object[] destination) => new { subject, messageContent = "texto", destination };

        await Call("Common/SendMessage", Message("direta", new { Id = "pedro", Type = "PERSON" }, new { Id = "USA06", Type = "TERMINAL" }), sender);
        await Call("Common/SendMessage", Message("grupo", new { Id = "G-SUL", Type = "GROUP" }), sender);
        // Each unit gets the group message as well as the direct one, and each only once, even
        // though USA05 is reached through its user and USA06 as a terminal.
        Assert.Equal(["MessageAction:direta", "MessageAction:grupo"], await Updates(usa05));
        Assert.Equal(["MessageAction:direta", "MessageAction:grupo"], await Updates(usa06));
        // Update drains the queue, so a second call returns nothing.
        Assert.Empty(await Updates(usa05));

        var result = await Call("Common/SendMessage", Message("perdida", new { Id = "USA06", Type = "TERMINAL" }, new { Id = "G-X", Type = "GROUP" }), sender);
        // One unknown group fails the whole send with code 2, and the valid terminal gets nothing
        // either.
        Assert.Equal(2, (int)result["ResultCode"]);
        Assert.Empty(await Updates(usa06));
    }
}

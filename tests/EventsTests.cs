/*
 * Checks the Events service end to end, working through a unit's session and reading the outcome
 * back by event id or through the unit's CurrentEventId. Creating an event sets the creating
 * unit's current event, so the later close, comment, return and attach calls need no event id. The
 * tests share one running program and its seed data. Single and exact-list checks therefore expect
 * no other test to have queued work on the same unit.
 */
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Xunit;
using static SelvaRia.PublicSafety.MobileResponder.Tests.Api;

namespace SelvaRia.PublicSafety.MobileResponder.Tests;

public class EventsTests
{
    /// <summary>
    /// Latitude uses the invariant culture so it is always sent with a dot, and every field goes as
    /// a string; unitId stays null unless a target unit is named.
    /// </summary>
    static object NewEvent(double latitude, string unitId = null) => new
    {
        unitId, eventType = "CLIN", eventSubType = "default", comment = "Desmaio", patientName = "Rosa Lima", age = "71", months = "2",
        sex = "F", originEvent = "192", callerPhone = "11988887777", latitude = latitude.ToString(System.Globalization.CultureInfo.InvariantCulture), longitude = "-43.20"
    };

    static async Task<JsonNode> CurrentEvent(string token) =>
        (await Call("Events/GetEventById", new { agencyEventId = (string)(await Unit(token))["CurrentEventId"] }, token))["Data"];

    [Fact]
    public async Task EventTypesOfTheAgencyWithSubtypes()
    {
        var types = (await Call("Events/GetEventTypes", new { }, await LogOn("rocha", "VTR01")))["Data"].AsArray();
        // Single fails unless exactly one event type comes back for this unit's session.
        Assert.Equal("ROUBO", (string)Assert.Single(types)["Code"]);
        Assert.Equal("VEIC", (string)types[0]["SubTypes"][0]["Code"]);
    }

    [Fact]
    public async Task CreateEventMakesTheUnitsCurrentEventAndADispatchedOne()
    {
        string token = await LogOn("joao", "USA09");
        await Call("Events/CreateEvent", NewEvent(-23.0), token);
        var created = await CurrentEvent(token);
        Assert.True((bool)created["IsOpen"]);
        // The "default" subtype sent by NewEvent is stored as empty.
        Assert.Equal("", (string)created["EventSubType"]);
        Assert.Equal("Rosa Lima", (string)created["PatientName"]);
        Assert.Equal("2", (string)created["Months"]);
        // The latitude string comes back as a number, and CreatedBy is the creating unit.
        Assert.Equal(-23.0, (double)created["Latitude"]);
        Assert.Equal("USA09", (string)created["CreatedBy"]);
        var dispatched = (await Call("Events/GetDispatchedEvents", new { }, token))["Data"].AsArray();
        Assert.Contains((string)created["Id"], dispatched.Select(e => (string)e["Id"]));
        Assert.DoesNotContain("1001", dispatched.Select(e => (string)e["Id"]));
        // An unknown id still answers 200, with Data null.
        Assert.Null((await Call("Events/GetEventById", new { agencyEventId = "999999" }, token))["Data"]);
        // A call without a token gets a non-200 reply, so Send is used instead of Call.
        Assert.Equal("Token inválido", (string)(await Send("Events/GetEventById", new { agencyEventId = (string)created["Id"] })).Body["Message"]);
    }

    [Fact]
    public async Task FieldEventReachesTheNamedUnit()
    {
        string unit = await LogOn("maria", "USA12");
        await Call("Events/CreateFieldEventBasic", NewEvent(-23.0, "USA12"), await LogOn("joao", "USA09"));
        // The named unit's own session picks up the field event as its only queued action; Single
        // would fail if anything else were pending there.
        var action = Assert.Single((await Call("Common/Update", new { }, unit))["Data"].AsArray());
        Assert.Equal("EventAction", (string)action["ActionType"]);
        Assert.Equal("11988887777", (string)action["Event"]["CallerPhone"]);
        // Delivering the field event also makes it that unit's current event.
        Assert.Equal((string)action["Event"]["Id"], (string)(await Unit(unit))["CurrentEventId"]);
    }

    [Fact]
    public async Task ActiveEventsAreTheOpenOnesWithinTheRadius()
    {
        string token = await LogOn("joao", "USA10");
        await Call("Common/UpdateTracker", new { latitude = -22.90, longitude = -43.20 }, token);
        var ids = new List<string>();
        foreach (double latitude in new[] { -22.90, -22.91, -22.50 })
        {
            await Call("Events/CreateEvent", NewEvent(latitude), token);
            ids.Add((string)(await Unit(token))["CurrentEventId"]);
            // The first event is closed at once, so it must drop out of the active list.
            if (ids.Count == 1)
            {
                await Call("Events/CloseEvent", new { dispositionCode = "ATD", comments = "fim" }, token);
            }
        }
        var active = (await Call("Events/GetActiveEvents", new { }, token))["Data"].AsArray().Select(e => (string)e["Id"]).ToList();
        // Expected: the closed event is out, the one 0.01 degree of latitude away (about 1.1 km)
        // is in, and the one 0.40 degree away (about 44 km) is out, so the radius lies between
        // those distances.
        Assert.Equal([false, true, false], ids.Select(active.Contains));
    }

    [Fact]
    public async Task CommentsCloseAndReturn()
    {
        string token = await LogOn("joao", "USA11");
        await Call("Events/CreateEvent", NewEvent(-23.0), token);
        await Call("Events/AddComments", new { comments = "Paciente consciente" }, token);
        await Call("Events/CloseEvent", new { dispositionCode = "REM", comments = "Removida ao HC" }, token);
        // Last() takes the most recent dispatched event, which relies on the list being in
        // creation order.
        var closed = (await Call("Events/GetDispatchedEvents", new { }, token))["Data"].AsArray().Last();
        closed = (await Call("Events/GetEventById", new { agencyEventId = (string)closed["Id"] }, token))["Data"];
        Assert.False((bool)closed["IsOpen"]);
        Assert.Equal("REM", (string)closed["DispositionCode"]);
        // The added comment and the closing comment are both kept, in order, and each is tagged
        // with the unit that wrote it.
        Assert.Equal(["USA11:Paciente consciente", "USA11:Removida ao HC"], closed["Comments"].AsArray().Select(c => (string)c["UnitId"] + ":" + (string)c["Text"]));
        Assert.Null((string)(await Unit(token))["CurrentEventId"]);
        Assert.Equal("AVAILABLE", (string)(await Unit(token))["Status"]);

        await Call("Events/CreateEvent", NewEvent(-23.0), token);
        string returned = (string)(await Unit(token))["CurrentEventId"];
        // Returning leaves the event open, with the reason as its first comment, but detaches it
        // from the unit.
        await Call("Events/ReturnEvent", new { comments = "Avaria" }, token);
        var agencyEvent = (await Call("Events/GetEventById", new { agencyEventId = returned }, token))["Data"];
        Assert.True((bool)agencyEvent["IsOpen"]);
        Assert.Equal("Avaria", (string)agencyEvent["Comments"][0]["Text"]);
        Assert.Null((string)(await Unit(token))["CurrentEventId"]);
    }

    [Fact]
    public async Task AttachMediaStoresTheFileAndNeedsAComment()
    {
        string token = await LogOn("joao", "USA08");
        await Call("Events/CreateEvent", NewEvent(-23.0), token);
        // Each call gets new content, because disposing the request also disposes its content.
        MultipartFormDataContent Body(bool withComment)
        {
            var file = new ByteArrayContent([1, 2, 3]);
            file.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
            var body = new MultipartFormDataContent { { file, "file", "foto.jpg" } };
            if (withComment)
            {
                body.Add(new StringContent("Cena"), "comment");
            }
            return body;
        }
        // A missing comment still answers 200, with ResultCode 4; the later Single check shows
        // that no comment was added.
        Assert.Equal(4, (int)(await Call("Events/AttachMedia", null, token, Body(false)))["ResultCode"]);
        Assert.Equal(0, (int)(await Call("Events/AttachMedia", null, token, Body(true)))["ResultCode"]);

        var agencyEvent = await CurrentEvent(token);
        string comment = (string)Assert.Single(agencyEvent["Comments"].AsArray())["Text"];
        // The stored name is digits plus an extension taken from the image/jpeg content type, not
        // from foto.jpg.
        Assert.Matches(@"^Cena \[\d+\.jpeg\]$", comment);
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test output folder to the directory that holds src/Web.config, since
        // attachments are stored under src there.
        while (!File.Exists(Path.Combine(root.FullName, "src", "Web.config")))
        {
            root = root.Parent;
        }
        // comment[6..^1] drops the six characters of "Cena [" and the closing bracket, which
        // leaves the file name.
        string stored = Path.Combine(root.FullName, "src", "attachments", (string)agencyEvent["Id"], comment[6..^1]);
        Assert.Equal([1, 2, 3], File.ReadAllBytes(stored));
    }

    [Fact]
    public async Task HospitalPositionAndOperatorRadios()
    {
        string token = await SignIn();
        // A signed-in token with no unit logon is enough here; the position comes back as one
        // "lat,lon" string.
        Assert.Equal("-23.5572,-46.6701", (string)(await Call("Events/GetLatLonHospital", new { hospitalName = "Hospital das Clínicas" }, token))["Data"]);
        Assert.Null((await Call("Events/GetLatLonHospital", new { hospitalName = "Nenhum" }, token))["Data"]);
        var radios = (await Call("Events/GetOperatorRadio", new { num_1 = "1001" }, token))["Data"].AsArray();
        // The radios of event 1001 are compared as an exact ordered list.
        Assert.Equal(["Lúcia Prado:R-12", "Marcos Reis:R-07"], radios.Select(r => (string)r["Operator"] + ":" + (string)r["Radio"]));
    }
}

/*
 * Covers the FormHandler picklists and saved forms and the Inquiry searches, all on a signed-in
 * token with no unit logon. Each local helper turns a reply into a short string or list, so the
 * assertions check order as well as content.
 */
using Xunit;
using static SelvaRia.PublicSafety.MobileResponder.Tests.Api;

namespace SelvaRia.PublicSafety.MobileResponder.Tests;

public class FormsAndInquiryTests
{
    [Fact]
    public async Task Picklists()
    {
        string token = await SignIn();
        // Joins the Code fields in reply order, so each expected string also fixes the order.
        async Task<string> Codes(string operation) => string.Join(",", (await Call("FormHandler/" + operation, new { }, token))["Data"].AsArray().Select(r => (string)r["Code"]));
        Assert.Equal("CENTRO,LESTE", await Codes("GetHospitalRegions"));
        Assert.Equal("HC,HSM", await Codes("GetHospitals"));
        Assert.Equal("RA,RR", await Codes("GetRefuseReasons"));
        Assert.Equal("ATD,REM,OBT", await Codes("GetDispositions"));
        Assert.Equal("RCP,O2,IMOB", await Codes("GetActionsTaken"));
    }

    [Fact]
    public async Task FormIsFilledFromTheEventUntilOneIsSaved()
    {
        string token = await SignIn();
        // With no saved form, the form for event 1002 is filled from the event itself; this
        // expects freshly seeded data, with nothing saved yet for 1002.
        var form = (await Call("FormHandler/GetUpdatedForm", new { agencyEventId = "1002" }, token))["Data"];
        Assert.Equal("1002", (string)form["Num1"]);
        Assert.Equal("Rita Gomes", (string)form["PatientName"]);
        Assert.Equal("F", (string)form["Sex"]);
        // An unknown event still yields a form object, just with no Num1.
        Assert.Null((string)(await Call("FormHandler/GetUpdatedForm", new { agencyEventId = "999999" }, token))["Data"]["Num1"]);

        // Sex is absent from the saved form, so the null at the end shows that the saved form
        // replaces the event-filled one instead of merging with it.
        var saved = new { Num1 = "1002", PatientName = "Rita Gomes", HospitalCode = "HC", ActionsTaken = new[] { "IMOB" }, Notes = "Fratura" };
        Assert.Equal("Fratura", (string)(await Call("FormHandler/SaveAndRetrieveForm", new { form = saved }, token))["Data"]["Notes"]);
        form = (await Call("FormHandler/GetUpdatedForm", new { agencyEventId = "1002" }, token))["Data"];
        Assert.Equal("HC", (string)form["HospitalCode"]);
        Assert.Equal("IMOB", (string)form["ActionsTaken"][0]);
        Assert.Null((string)form["Sex"]);
    }

    [Fact]
    public async Task Searches()
    {
        string token = await SignIn();
        async Task<List<string>> Find(string operation, object body, string field) =>
            (await Call("Inquiry/" + operation, body, token))["Data"]["Records"].AsArray().Select(r => (string)r[field]).ToList();
        // A lower-case plate matches, while a plate one character short finds nothing.
        Assert.Equal(["Fiat Uno"], await Find("FindVehicle", new { plate = "abc1d23" }, "Model"));
        Assert.Empty(await Find("FindVehicle", new { plate = "ABC1D2" }, "Model"));
        // Name searches ignore case, while identification must match in full: one digit short
        // finds nothing.
        Assert.Equal(["Mandado de prisão em aberto"], await Find("FindPerson", new { name = "prates" }, "Situation"));
        Assert.Equal(["Carlos Pereira"], await Find("FindPerson", new { identification = "123456789" }, "Name"));
        Assert.Empty(await Find("FindPerson", new { identification = "12345678" }, "Name"));
        Assert.Equal(["CDP Belém"], await Find("FindArrested", new { name = "NUNES" }, "Prison"));
        Assert.Equal(["José Ferreira"], await Find("FindArrested", new { nickname = "faca" }, "Name"));
        // Each search refuses a call that has no token.
        foreach (var (operation, body) in new (string, object)[] { ("FindVehicle", new { plate = "ABC1D23" }), ("FindPerson", new { name = "prates" }), ("FindArrested", new { name = "NUNES" }) })
        {
            Assert.Equal("Token inválido", (string)(await Send("Inquiry/" + operation, body)).Body["Message"]);
        }
    }

    [Fact]
    public async Task SearchWithBothOrNeitherInputIsInvalid()
    {
        string token = await SignIn();
        // Giving both inputs or neither answers 200 with ResultCode 5, not an HTTP error.
        Assert.Equal(5, (int)(await Call("Inquiry/FindPerson", new { name = "Carlos", identification = "123456789" }, token))["ResultCode"]);
        Assert.Equal(5, (int)(await Call("Inquiry/FindArrested", new { }, token))["ResultCode"]);
    }
}

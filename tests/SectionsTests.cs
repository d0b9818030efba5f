/*
 * Covers the record section pages, pesticide products, the field walk map and tents, all driven as
 * a browser would through Site. NewRecord creates a record and returns its number from the Current
 * link; Submit loads a form page, keeps its inputs, overrides chosen fields and posts to the
 * form's action; Key takes a row's key from a link in a returned list. Rows made with Submit are
 * then found, edited and deleted by the key read from the list page that the save returns.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The record sections (list, add, edit, delete), pesticide products, field walk map, tents.</summary>
public class SectionsTests
{
    static async Task<int> NewRecord(Site admin, string clientId = "")
    {
        var lot = Site.Unique("S");
        var list = await admin.Post("Records/Create", ("SeedLot", lot), ("CategoryId", "1"), ("ClientId", clientId));
        // int.Parse fails when no Current link follows the lot, stopping the test before later
        // steps run on a missing record.
        return int.Parse(Regex.Match(list, $@"<td>{lot}</td>.*?Records/Current/(\d+)", RegexOptions.Singleline).Groups[1].Value);
    }

    /// <summary>Fills the form of the page as a browser does (its own inputs, some replaced) and posts it.</summary>
    static async Task<string> Submit(Site site, string page, params (string Name, string Value)[] values)
    {
        var html = await site.Get(page);
        // Only tags with name before value are read, e.g. <input name="Id" value="7"> gives ("Id",
        // "7"); entities are decoded back to characters. Every page input whose name is given in
        // values is dropped and the given pairs appended, so a repeated name such as
        // Products.Index can be sent several times.
        var form = Regex.Matches(html, "<input[^>]*name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\"")
            .Select(m => (m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value)))
            .Where(f => !values.Any(v => v.Name == f.Item1)).Concat(values).ToArray();
        // Posts to the first form's action on the page; with no form the path is empty.
        return await site.Post(Regex.Match(html, "<form action=\"([^\"]+)\"").Groups[1].Value, form);
    }

    static string Key(string html, string controller, string action, int record) =>
        Regex.Match(html, $"records/{controller}/{action}/{record}/False/([0-9a-f-]+)\"").Groups[1].Value;

    /// <summary>
    /// Each case names a section controller and one text field its form edits.
    /// </summary>
    [Theory]
    [InlineData("Weeds", "WeedName")]
    [InlineData("PreWeeds", "WeedName")]
    [InlineData("Insects", "InsectName")]
    [InlineData("Diseases", "DiseaseName")]
    [InlineData("Isolations", "AdjacentCrop")]
    [InlineData("CropRotations", "Crop")]
    [InlineData("Fertilizers", "Product")]
    [InlineData("Pesticides", "Comments")]
    [InlineData("TrackLogs", "ScoutName")]
    [InlineData("HerbicideDrift", "Herbicide")]
    [InlineData("RogueingOT", "Comments")]
    [InlineData("RogueingVolunteerCanola", "Comments")]
    [InlineData("RogueingWeed", "WeedName")]
    [InlineData("Tent", "Comments")]
    public async Task AdminAddsEditsAndDeletesASectionRow(string controller, string field)
    {
        var admin = await Site.SuperAdmin();
        int record = await NewRecord(admin);
        string first = Site.Unique("a"), second = Site.Unique("b");

        var list = await Submit(admin, $"records/{controller}/Edit/{record}/False", (field, first), ("HistoryDate", "2026-05-01"));
        // A successful save redirects to that section's Index page.
        Assert.Contains($"records/{controller}/Index/{record}", admin.LastUrl);
        Assert.Contains(first, list);
        var id = Key(list, controller, "Edit", record);

        list = await Submit(admin, $"records/{controller}/Edit/{record}/False/{id}", (field, second));
        Assert.Contains(second, list);
        Assert.DoesNotContain(first, list);

        // A GET to the delete address leaves the row, as the next line checks; only the posted
        // form deletes.
        await admin.Get($"records/{controller}/Delete/{record}/False/{id}"); // a plain link deletes nothing
        Assert.Contains(second, await admin.Get($"records/{controller}/Index/{record}/False"));
        list = await admin.Press($"records/{controller}/Index/{record}/False", $"records/{controller}/Delete/{record}/False/{id}");
        Assert.Contains($"records/{controller}/Index/{record}", admin.LastUrl);
        Assert.DoesNotContain(second, list);
    }

    [Fact]
    public async Task FirstVisitToAListDeletesItsFirstRow()
    {
        var admin = await Site.SuperAdmin();
        int record = await NewRecord(admin);
        string first = Site.Unique("w"), second = Site.Unique("w");
        await Submit(admin, $"records/Weeds/Edit/{record}/False", ("WeedName", first), ("HistoryDate", "2026-05-02"));
        // Key takes the first Edit link in the list, which the asserts below show belongs to the
        // row named first.
        var id = Key(await Submit(admin, $"records/Weeds/Edit/{record}/False", ("WeedName", second), ("HistoryDate", "2026-05-01")), "Weeds", "Edit", record);

        // This session has no anti-forgery cookie before Press loads the list, so the delete must
        // succeed with the token the list page itself writes.
        var fresh = await Site.SuperAdmin(); // no anti-forgery cookie yet: the list sets it while it writes a form per row
        var list = await fresh.Press($"records/Weeds/Index/{record}/False", $"records/Weeds/Delete/{record}/False/{id}");
        Assert.Equal(HttpStatusCode.OK, fresh.LastStatus);
        Assert.DoesNotContain(first, list);
        Assert.Contains(second, list);
    }

    [Fact]
    public async Task TentCoordinatesAreCheckedAndDetailsShown()
    {
        var admin = await Site.SuperAdmin();
        int record = await NewRecord(admin);
        var edit = $"records/Tent/Edit/{record}/False";
        var list = await Submit(admin, edit, ("Coordinates", "2,3"), ("Comments", "first tent"));
        var tent = Key(list, "Tent", "Edit", record);

        // Rejected in turn: non-integers, a value above 10, and " 2, 3", which counts as the same
        // place as the existing "2,3".
        Assert.Contains("The Coordinates field must be Integer,Integer format!", await Submit(admin, edit, ("Coordinates", "a,b")));
        Assert.Contains("The max Coordinates are 10,10!", await Submit(admin, edit, ("Coordinates", "11,2")));
        Assert.Contains("A Tent exists at the given Coordinates!", await Submit(admin, edit, ("Coordinates", " 2, 3")));

        // Saving the existing tent with its own coordinates is not taken as a clash.
        Assert.Contains("first tent again", await Submit(admin, $"{edit}/{tent}", ("Coordinates", "2,3"), ("Comments", "first tent again")));
        Assert.Contains($"records/Tent/Index/{record}", admin.LastUrl);

        var details = await admin.Get($"records/Tent/Details/{record}/False/True/{tent}");
        Assert.Contains("2,3", details);
        Assert.Contains($"href=\"/Records/Current/{record}\"", details);
    }

    [Fact]
    public async Task PesticideKeepsItsProductsAndGetsNewProductRows()
    {
        var admin = await Site.SuperAdmin();
        int record = await NewRecord(admin);
        // Products.Index values p1 and p2 tell model binding which bracketed entries form each
        // product.
        var list = await Submit(admin, $"records/Pesticides/Edit/{record}/False", ("HistoryDate", "2026-05-01"),
            ("Products.Index", "p1"), ("Products[p1].Name", "Roundup"), ("Products[p1].Rate", "1 L/ac"),
            ("Products.Index", "p2"), ("Products[p2].Name", "Liberty"), ("Products[p2].Rate", "2 L/ac"));
        Assert.Contains("Roundup 1 L/ac, Liberty 2 L/ac", list);

        var edit = await admin.Get($"records/Pesticides/Edit/{record}/False/{Key(list, "Pesticides", "Edit", record)}");
        // On the edit page the saved products come back under hex-and-dash indexes instead of p1
        // and p2.
        Assert.Matches("name=\"Products\\[[0-9a-f-]+\\].Name\" value=\"Roundup\"", edit);
        Assert.Contains("value=\"Liberty\"", edit);

        var row = await admin.Get("Pesticides/NewPesticideRow");
        // The backreference checks that a new row uses its own Index value in the name of its Rate
        // field.
        Assert.Matches("name=\"Products.Index\" value=\"([0-9a-f-]+)\".*name=\"Products\\[\\1\\].Rate\"", row);
    }

    [Fact]
    public async Task FieldWalkIsDrawnAsATrack()
    {
        var admin = await Site.SuperAdmin();
        int record = await NewRecord(admin);
        var list = await Submit(admin, $"records/TrackLogs/Edit/{record}/False", ("HistoryDate", "2026-05-01"),
            ("Points", "50.1,-97.2;50.2,-97.1;50.15,-97.0"), ("Comments", "walked the east side"));

        var map = await admin.Get($"records/TrackLogs/ViewOnMap/{record}/False/{Key(list, "TrackLogs", "ViewOnMap", record)}");
        // Three points in give three drawn points, each written with digits and dots only.
        Assert.Matches("<polyline points=\"[\\d.]+,[\\d.]+ [\\d.]+,[\\d.]+ [\\d.]+,[\\d.]+\"", map);
        Assert.Contains("walked the east side", map);
    }

    [Fact]
    public async Task ClientSeesOwnRecordSectionsReadOnlyAndIsSentAwayFromOthers()
    {
        var admin = await Site.SuperAdmin();
        string name = Site.Unique("c"), weed = Site.Unique("w");
        var accounts = await admin.Post("Accounts/Create", ("UserName", name), ("Email", name + "@x.org"), ("Password", "Pass!word1"), ("role", "Client"));
        var clientId = Regex.Match(accounts, $@"<td>{name}</td>.*?Accounts/Edit/([0-9a-f-]{{36}})", RegexOptions.Singleline).Groups[1].Value;
        int own = await NewRecord(admin, clientId), other = await NewRecord(admin);
        await Submit(admin, $"records/Weeds/Edit/{own}/False", ("WeedName", weed), ("HistoryDate", "2026-05-01"));

        var client = new Site();
        await client.LogOn(name, "Pass!word1");
        var list = await client.Get($"records/Weeds/Index/{own}/False");
        Assert.Contains(weed, list);
        // The client's list shows the weed but no Edit link.
        Assert.DoesNotContain("/Edit/", list);
        await Submit(admin, $"records/TrackLogs/Edit/{own}/False", ("HistoryDate", "2026-05-01"), ("Points", "50.1,-97.2;50.2,-97.1"));
        Assert.DoesNotContain("ViewOnMap", await client.Get($"records/TrackLogs/Index/{own}/False")); // the map is Admin-only

        await client.Get($"records/Weeds/Index/{other}/False");
        Assert.Contains("/Records", client.LastUrl);
        // Asking for another client's record redirects to Records with a reason in the escaped
        // query string.
        Assert.Contains("reason=You do not own the record specified", Uri.UnescapeDataString(client.LastUrl));
    }
}

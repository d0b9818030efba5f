/*
 * Drives the scout and bundle pages with a super-admin Site and reads the created ids back out of
 * the returned HTML with regular expressions. CreateScout posts the create form and takes the id
 * from the first Edit link after the new name's cell; Checked finds a checked input with a given
 * name and value, which is how the pages show chosen check boxes. Ids are parsed from the list
 * pages that the create and edit posts return, so each test depends on those responses listing the
 * rows.
 */
using System.Text.RegularExpressions;
using Xunit;

public class ScoutsTests
{
    // creates a scout; gives its name and id (from its Edit link)
    static async Task<(string Name, string Id)> CreateScout(Site admin)
    {
        var name = Site.Unique("scout");
        var html = await admin.Post("Scouts/Create", ("Name", name), ("DeviceId", "dev1"));
        // Singleline lets the lazy .*? cross line breaks up to the nearest Edit link after the
        // name; if the name is absent the id comes back empty.
        return (name, Regex.Match(html, $@"<td>{name}</td>.*?Scouts/Edit/(\d+)", RegexOptions.Singleline).Groups[1].Value);
    }

    static bool Checked(string html, string name, string value) =>
        Regex.Matches(html, "<input[^>]*>").Any(m => m.Value.Contains($"name=\"{name}\"") && m.Value.Contains($"value=\"{value}\"") && m.Value.Contains("checked"));

    [Fact]
    public async Task ListsActiveAndInactiveScouts()
    {
        var site = await Site.SuperAdmin();
        var (name, id) = await CreateScout(site);
        // A new scout is active: Index offers to deactivate it and the inactive list leaves it
        // out.
        Assert.Contains("Scouts/Deactivate/" + id, await site.Get("Scouts/Index"));
        Assert.DoesNotContain(name, await site.Get("Scouts/InActive"));
    }

    [Fact]
    public async Task CreateAndEditScoutRefreshesCachedList()
    {
        var site = await Site.SuperAdmin();
        var (name, id) = await CreateScout(site);
        // The record form lists the new name at once, and again the edited name below, so the
        // cached list is refreshed after create and edit.
        Assert.Contains(name, await site.Get("Records/Create"));
        // A repeated name is refused even with a different device id.
        Assert.Contains("This scout name already exists", await site.Post("Scouts/Create", ("Name", name), ("DeviceId", "dev2")));
        Assert.Contains($"value=\"{name}\"", await site.Get("Scouts/Edit/" + id));
        Assert.Contains($"<td>{name}x</td><td>dev3</td>", await site.Post("Scouts/Edit/" + id, ("Id", id), ("Name", name + "x"), ("DeviceId", "dev3")));
        Assert.Contains(name + "x", await site.Get("Records/Create"));
    }

    [Fact]
    public async Task BundlesCreateEditDelete()
    {
        var site = await Site.SuperAdmin();
        var (_, a) = await CreateScout(site);
        var (_, b) = await CreateScout(site);
        var name = Site.Unique("bundle");
        // Id 0 marks a new bundle; ScoutIds is repeated once per member scout.
        var html = await site.Post("Scouts/CreateBundle", ("Id", "0"), ("Name", name), ("ScoutIds", a), ("ScoutIds", b));
        var id = Regex.Match(html, $@"<td>{name}</td>.*?Scouts/EditBundle/(\d+)", RegexOptions.Singleline).Groups[1].Value;
        Assert.Contains("This bundle name already exists", await site.Post("Scouts/CreateBundle", ("Id", "0"), ("Name", name), ("ScoutIds", a)));
        html = await site.Get("Scouts/EditBundle/" + id);
        Assert.True(Checked(html, "ScoutIds", a) && Checked(html, "ScoutIds", b));
        // Posting only b as a member takes a out of the bundle while renaming it.
        await site.Post("Scouts/EditBundle/" + id, ("Id", id), ("Name", name + "x"), ("ScoutIds", b));
        html = await site.Get("Scouts/EditBundle/" + id);
        Assert.True(!Checked(html, "ScoutIds", a) && Checked(html, "ScoutIds", b) && html.Contains(name + "x"));
        Assert.Contains("The Name field is required.", await site.Post("Scouts/EditBundle/" + id, ("Id", id), ("Name", "")));
        // Press posts the delete form with its hidden inputs; the Index page returned no longer
        // holds the name.
        Assert.DoesNotContain(name, await site.Press("Scouts/Index", "Scouts/DeleteBundle/" + id));
    }

    [Fact]
    public async Task DeactivateTakesScoutOffCurrentRecordsOnly()
    {
        var site = await Site.SuperAdmin();
        var (scout, id) = await CreateScout(site);
        var (_, client) = await AccountsTests.CreateAccount(site, "Client");
        var lots = new[] { Site.Unique("lot"), Site.Unique("lot") };
        foreach (var lot in lots)
            await site.Post("Records/Create", ("SeedLot", lot), ("ClientId", client), ("CategoryId", "1"), ("ScoutIdList", id));
        var index = await site.Get("Records/Index");
        var rec = lots.Select(l => Regex.Match(index, $@"{l}.*?Records/Current/(\d+)", RegexOptions.Singleline).Groups[1].Value).ToArray();
        // Doubled braces give a literal {36} inside the interpolated pattern, matching a
        // 36-character key.
        var archived = Regex.Match(index, $@"{lots[1]}.*?Records/Archive/([0-9a-f-]{{36}})", RegexOptions.Singleline).Groups[1].Value;
        await site.Get("Records/Archive/" + archived);
        Assert.True(Checked(await site.Get("Records/EditHistory/" + rec[0]), "ScoutIdList", id));

        await site.Get("Scouts/Deactivate/" + id);
        Assert.Contains("Scouts/Activate/" + id, await site.Get("Scouts/InActive"));
        // A deactivated scout is left out of the record create form.
        Assert.DoesNotContain(scout, await site.Get("Records/Create"));
        // EditHistory offers active scouts only: look after activating; the archived record kept it
        await site.Get("Scouts/Activate/" + id);
        Assert.Contains("Scouts/Deactivate/" + id, await site.Get("Scouts/Index"));
        // After reactivation the current record has lost the scout, while the archived one still
        // has it checked.
        Assert.False(Checked(await site.Get("Records/EditHistory/" + rec[0]), "ScoutIdList", id));
        Assert.True(Checked(await site.Get("Records/EditHistory/" + rec[1]), "ScoutIdList", id));
    }
}

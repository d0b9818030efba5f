/*
 * Exercises the history, report and CSV export pages over HTTP through Site sessions and the Rec
 * helpers. Most tests start from TwoRecords, post forms built by Report, and split the returned
 * CSV with Lines to count rows and check their leading fields. Each row count asserted follows
 * from the rows TwoRecords writes and the date range posted, so changing the seeded rows changes
 * those counts. Header is the whole body expected from an export that finds no rows.
 */
using Xunit;

public class ReportsTests
{
    /// <summary>Two records of one client, each with a weed and an insect in 2024 and an old weed in 2020.</summary>
    static async Task<(Site Admin, string Client, (string Lot, int Id, string Guid) A, (string Lot, int Id, string Guid) B)> TwoRecords()
    {
        var admin = await Site.SuperAdmin();
        var client = await Rec.Client(admin);
        var a = await Rec.Record(admin, client.Id);
        var b = await Rec.Record(admin, client.Id);
        // The lot is appended to each name so that any row in the output can be tied to its
        // record.
        foreach (var r in new[] { a, b })
        {
            await Rec.Weed(admin, r.Id, "2024-06-01", "Thistle" + r.Lot);
            await Rec.Insect(admin, r.Id, "2024-07-15", "Beetle" + r.Lot);
            // This weed lies outside the one-year range most tests post, so its absence shows the
            // date filter at work.
            await Rec.Weed(admin, r.Id, "2020-05-01", "OldWeed" + r.Lot);
        }
        return (admin, client.Name, a, b);
    }

    /// <summary>
    /// Sends one recIdList pair per id, so a call with no ids posts no record at all, which
    /// DoReport rejects. The category and client filters are always posted empty.
    /// </summary>
    static (string, string)[] Report(string repName, string start, string end, params int[] ids) =>
        ids.Select(i => ("recIdList", i.ToString())).Concat(new[] { ("repName", repName), ("startDate", start), ("endDate", end),
            ("filterCategory", ""), ("filterClient", "") }).ToArray();

    /// <summary>
    /// An export with no data rows returns exactly this string, line break included.
    /// </summary>
    const string Header = "Seed Lot,Section,Date,Details\r\n";

    /// <summary>
    /// Empty entries are dropped, so a trailing line break adds no element: "H\r\nx\r\n" gives two
    /// entries, the header and one row.
    /// </summary>
    static string[] Lines(string csv) => csv.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);

    [Fact]
    public async Task HistoryShowsChosenSectionsAndDatesAndExportsTheSameRows()
    {
        var fresh = await Site.SuperAdmin();
        // Before any history settings are chosen, a fresh session gets an error page and is
        // redirected to the Records list with a message.
        Assert.Contains("An Exception has occurred", await fresh.Get("Records/History"));
        Assert.Contains("/Records?message=", fresh.LastUrl);
        var (admin, _, a, _) = await TwoRecords();
        Assert.Contains("value=\"2\"", await admin.Get($"Records/HistorySettings/{a.Id}"));
        // Chooses columns 0 and 2 with a one-year range; the weed and insect rows of that lot then
        // show while the old weed does not.
        var html = await admin.Post($"Records/HistorySettings/{a.Id}", ("recordId", a.Id.ToString()), ("columns", "0"), ("columns", "2"),
            ("startDate", "2024-01-01"), ("endDate", "2024-12-31"));
        Assert.Contains("Thistle" + a.Lot, html);
        Assert.Contains("Beetle" + a.Lot, html);
        Assert.DoesNotContain("OldWeed", html);
        // The History page shows the same rows again without a new post, so the chosen settings
        // are kept in the session.
        Assert.Contains("Beetle" + a.Lot, await admin.Get("Records/History"));
        var csv = Lines(await admin.Post($"Export/ExportHistory/{a.Id}"));
        // Only the first two fields of each line are compared: a header and one insect row then
        // one weed row, because the old weed is out of range.
        Assert.Equal(new[] { "Seed Lot,Section", $"{a.Lot},Insects", $"{a.Lot},Weeds" }, csv.Select(l => string.Join(",", l.Split(',').Take(2))));
        // A range holding no rows makes the export return the header alone.
        await admin.Post($"Records/HistorySettings/{a.Id}", ("recordId", a.Id.ToString()), ("columns", "0"), ("startDate", "2010-01-01"), ("endDate", "2010-12-31"));
        Assert.Equal(Header, await admin.Post($"Export/ExportHistory/{a.Id}"));
    }

    [Fact]
    public async Task DataReportsFullAndCustomerWithTheirErrors()
    {
        var (admin, _, a, b) = await TwoRecords();
        Assert.Contains(a.Lot, await admin.Get("Export/DataReports"));
        Assert.Contains("Please select at least one item to report on.", await admin.Post("Export/DoReport", Report("Full Report", "2024-01-01", "2024-12-31")));
        Assert.Contains("No results found. Please adjust the date range.", await admin.Post("Export/DoReport", Report("Full Report", "2010-01-01", "2010-12-31", a.Id, b.Id)));

        var full = Lines(await admin.Post("Export/DoReport", Report("Full Report", "2024-01-01", "2024-12-31", a.Id, b.Id)));
        // Five lines: the header plus two records times one weed and one insect each; both old
        // weeds fall outside the range.
        Assert.Equal(5, full.Length);
        Assert.DoesNotContain(full, l => l.Contains("OldWeed"));

        // Through DoReport the customer report returns a page naming the seed lots rather than
        // CSV.
        Assert.Contains("Seed lots: " + a.Lot, await admin.Post("Export/DoReport", Report("Customer Report", "2024-01-01", "2024-12-31", a.Id, b.Id)));
        Assert.Contains("Please select at least one column to show", await admin.Post("Export/CustomerReport", Report("Customer Report", "2024-01-01", "2024-12-31", a.Id, b.Id)));
        // The range now starts early enough to include the old weeds, and only column 0 is chosen:
        // header plus two records times two weeds gives five lines, each data line in the Weeds
        // section.
        var custom = Lines(await admin.Post("Export/CustomerReport", Report("Customer Report", "2020-01-01", "2024-12-31", a.Id, b.Id).Append(("columns", "0")).ToArray()));
        Assert.Equal(5, custom.Length);
        Assert.All(custom.Skip(1), l => Assert.Contains(",Weeds,", l));
    }

    [Fact]
    public async Task ClientReportsAndExportsOnlyItsOwn()
    {
        var (admin, client, a, _) = await TwoRecords();
        // A record of a second client, whose weed row must never reach the first client.
        var other = await Rec.Record(admin, (await Rec.Client(admin)).Id);
        await Rec.Weed(admin, other.Id, "2024-06-01", "Foreign");
        var site = await Rec.LogOn(client);
        var page = await site.Get("Export/DataReports");
        Assert.Contains(a.Lot, page);
        Assert.DoesNotContain(other.Lot, page);
        // The client asks for its own record and the foreign one; only its own rows come back.
        var csv = await site.Post("Export/DoReport", Report("Full Report", "2024-01-01", "2024-12-31", a.Id, other.Id));
        Assert.Contains("Thistle" + a.Lot, csv);
        Assert.DoesNotContain("Foreign", csv);
        Assert.Contains("Export/ExportClients", await site.Get("Records"));
        var clients = Lines(await site.Post("Export/ExportClients"));
        // Header plus one row, and that row holds the client's name as a whole field.
        Assert.Equal(2, clients.Length);
        Assert.Contains("," + client + ",", clients[1]);
    }

    [Fact]
    public async Task ExportSingleSeedLotHoldsAllItsRows()
    {
        var (admin, _, a, _) = await TwoRecords();
        // A name with a non-ASCII letter checks that it comes back unchanged in the CSV.
        await Rec.Weed(admin, a.Id, "2024-06-02", "Chénopode"); // not ASCII
        var csv = Lines(await admin.Post($"Export/ExportSingleSeedLot/{a.Id}"));
        // No date filter applies here: header, the three rows from TwoRecords including the old
        // weed, and this weed make five lines.
        Assert.Equal(5, csv.Length);
        Assert.Contains(csv, l => l.EndsWith("WeedName: Chénopode"));
        Assert.All(csv.Skip(1), l => Assert.StartsWith(a.Lot + ",", l));
        // A record posted with an empty client id and no rows exports the header alone.
        var empty = await Rec.Record(admin, "");
        Assert.Equal(Header, await admin.Post($"Export/ExportSingleSeedLot/{empty.Id}"));
    }

    [Fact]
    public async Task AdminExportsAccountsClientsAndScouts()
    {
        var admin = await Site.SuperAdmin();
        var client = await Rec.Client(admin);
        var scout = await Rec.Scout(admin);
        var accounts = await admin.Post("Export/ExportAccounts");
        Assert.StartsWith("User Name,Email,Role", accounts);
        Assert.Contains($"{client.Name},{client.Name}@x.org,Client", accounts);
        Assert.Contains($"{client.Id},{client.Name}", await admin.Post("Export/ExportClients"));
        // The scout's line follows a line break, so its name opens a row and is followed by the
        // scout role.
        Assert.Contains($"\r\n{scout},scout", await admin.Post("Export/ExportScouts"));
    }
}

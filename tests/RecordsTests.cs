/*
 * End-to-end tests of the records pages, run against the site over HTTP. Rec builds fixtures as a
 * user would, by posting the site's own forms and reading ids from the returned HTML with regular
 * expressions: scout ids from the Records/Create checkboxes, client Guids from the accounts list,
 * and a record's int id and seed lot Guid from its list row. RecordsTests then checks listing,
 * ownership, archiving, deletion, editing, photo upload and sublots, each test getting its admin
 * session from Site.SuperAdmin and making its own uniquely named data.
 */
using System.IO.Compression;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Sets up accounts, scouts, records and section rows through the site, as an Admin would.</summary>
static class Rec
{
    public const string Pwd = "Passw0rd!x";

    /// <summary>
    /// The name doubles as the DeviceId. The pattern expects the checkbox's value, then the closing
    /// "/&gt;" and the scout's name right after it; no match makes int.Parse("") throw
    /// FormatException.
    /// </summary>
    public static async Task<int> Scout(Site admin)
    {
        var name = Site.Unique("scout");
        await admin.Post("Scouts/Create", ("Name", name), ("DeviceId", name));
        return int.Parse(Regex.Match(await admin.Get("Records/Create"), $"value=\"(\\d+)\"[^>]*/>{name}<").Groups[1].Value);
    }

    /// <summary>A Client account: its name and Guid (from its Edit link in the accounts list).</summary>
    public static async Task<(string Name, string Id)> Client(Site admin)
    {
        var name = Site.Unique("cli");
        var list = await admin.Post("Accounts/Create", ("UserName", name), ("Email", name + "@x.org"), ("Password", Pwd), ("role", "Client"));
        // Row first narrows the page to this account's row, so the Edit link found is its own and
        // not one from an earlier row.
        return (name, Regex.Match(Row(list, name), "Accounts/Edit/([0-9a-f-]{36})").Groups[1].Value);
    }

    /// <summary>A new record: its seed lot, id and seed lot id, read from the records list.</summary>
    public static async Task<(string Lot, int Id, string Guid)> Record(Site admin, string clientId, params int[] scouts)
    {
        var lot = Site.Unique("lot");
        // One ScoutIdList pair per scout lets the model binder build the list; category 1 must
        // exist; the male parent line code "LM-" plus the lot lets later tests find the record's
        // details on other pages.
        var form = scouts.Select(s => ("ScoutIdList", s.ToString())).Append(("SeedLot", lot)).Append(("ClientId", clientId))
            .Append(("CategoryId", "1")).Append(("ParentLineCodeMale", "LM-" + lot));
        var row = Row(await admin.Post("Records/Create", form.ToArray()), lot);
        // The int id comes from the row's Current link and the Guid from its Archive link; a row
        // without a Current link makes int.Parse fail.
        return (lot, int.Parse(Regex.Match(row, @"Current/(\d+)").Groups[1].Value), Regex.Match(row, @"Archive/([0-9a-f-]{36})").Groups[1].Value);
    }

    /// <summary>The list row of a seed lot ("" when absent).</summary>
    public static string Row(string html, string lot) => Regex.Match(html, $"<td>{lot}</td>.*?</tr>", RegexOptions.Singleline).Value;

    public static Task Weed(Site admin, int id, string date, string name) =>
        admin.Post($"records/Weeds/Edit/{id}/False", ("HistoryDate", date), ("WeedName", name), ("RecordId", id.ToString()));

    public static Task Insect(Site admin, int id, string date, string name) =>
        admin.Post($"records/Insects/Edit/{id}/False", ("HistoryDate", date), ("InsectName", name), ("RecordId", id.ToString()));

    public static async Task<Site> LogOn(string user)
    {
        var site = new Site();
        await site.LogOn(user, Pwd);
        return site;
    }
}

public class RecordsTests
{
    /// <summary>
    /// Finds the ScoutIdList input whose value is the scout id and checks its tag for "checked";
    /// for scout 7, a tag reading ScoutIdList" value="7" checked="checked" /&gt; gives true, and
    /// the quote before the value keeps 17 from matching.
    /// </summary>
    static bool Ticked(string html, int scout) => Regex.Match(html, $"ScoutIdList\" value=\"{scout}\"[^>]*>").Value.Contains("checked");

    [Fact]
    public async Task AdminCreatesRecordAndDuplicateSeedLotIsRefused()
    {
        var admin = await Site.SuperAdmin();
        var client = await Rec.Client(admin);
        var r = await Rec.Record(admin, client.Id);
        Assert.Contains(client.Name, Rec.Row(await admin.Get("Records"), r.Lot));
        var html = await admin.Post("Records/Create", ("SeedLot", r.Lot), ("ClientId", client.Id), ("CategoryId", "1"));
        Assert.Contains("This report Seed Lot already exists!", html);
    }

    [Fact]
    public async Task ClientSeesOnlyItsOwnRecords()
    {
        var admin = await Site.SuperAdmin();
        var (mine, other) = (await Rec.Client(admin), await Rec.Client(admin));
        var a = await Rec.Record(admin, mine.Id);
        var b = await Rec.Record(admin, other.Id);
        var site = await Rec.LogOn(mine.Name);
        var list = await site.Get("Records");
        Assert.Contains(a.Lot, list);
        Assert.DoesNotContain(b.Lot, list);
        // A client can open its own record, which shows its parent line code and the export and
        // weeds links; another client's record gives the ownership message instead.
        var current = await site.Get($"Records/Current/{a.Id}");
        Assert.Contains("LM-" + a.Lot, current);
        Assert.Contains($"Export/ExportSingleSeedLot/{a.Id}", current);
        Assert.Contains($"records/Weeds/Index/{a.Id}/False", current);
        Assert.Contains("You do not own this report!", await site.Get($"Records/Current/{b.Id}"));
    }

    [Fact]
    public async Task ArchiveAndUnarchiveMoveTheRecordBetweenLists()
    {
        var admin = await Site.SuperAdmin();
        var client = await Rec.Client(admin);
        var r = await Rec.Record(admin, client.Id);
        await (await Rec.LogOn(client.Name)).Get($"Records/Archive/{r.Guid}"); // Admins alone archive
        Assert.Contains(r.Lot, await admin.Get("Records"));
        Assert.Contains("Archive Successful!", await admin.Get($"Records/Archive/{r.Guid}"));
        Assert.DoesNotContain(r.Lot, await admin.Get("Records"));
        Assert.Contains($"UnArchive/{r.Guid}", await admin.Get("Records/Archives"));
        Assert.Contains("This is not a current report Id", await admin.Get($"Records/Current/{r.Id}"));
        Assert.Contains("Unarchive Successful!", await admin.Get($"Records/UnArchive/{r.Guid}"));
        Assert.Contains(r.Lot, await admin.Get("Records"));
    }

    [Fact]
    public async Task DeleteAfterConfirm()
    {
        var admin = await Site.SuperAdmin();
        var r = await Rec.Record(admin, (await Rec.Client(admin)).Id);
        // The confirm link is taken from the record's row without its leading slash, and Delete is
        // then pressed from that page.
        var confirm = Regex.Match(Rec.Row(await admin.Get("Records"), r.Lot), "href=\"/(Records/ConfirmDeleteRecord[^\"]+)\"").Groups[1].Value;
        Assert.Contains($"Delete seed lot {r.Lot}?", await admin.Get(confirm));
        Assert.Contains("Seedlot deleted successfully", await admin.Press(confirm, $"Records/Delete/{r.Guid}"));
        Assert.DoesNotContain(r.Lot, await admin.Get("Records"));
    }

    [Fact]
    public async Task EditHubAndDetailsSaveCommentsAndScouts()
    {
        var admin = await Site.SuperAdmin();
        var client = await Rec.Client(admin);
        var (s1, s2) = (await Rec.Scout(admin), await Rec.Scout(admin));
        var r = await Rec.Record(admin, client.Id, s1);
        Assert.Contains($"records/Tent/Index/{r.Id}/True", await admin.Get($"Records/Edit/{r.Id}"));
        // Posting only s2 in ScoutIdList replaces the record's scouts, so s1 ends unticked; the
        // newline in Comments is shown as <br/> on the current view.
        await admin.Post($"Records/EditHistory/{r.Id}", ("Id", r.Id.ToString()), ("SeedLotId", r.Guid), ("SeedLot", r.Lot),
            ("ClientId", client.Id), ("CategoryId", "1"), ("ScoutIdList", s2.ToString()), ("Actions", "Spray"), ("Comments", "line one\nline two"));
        Assert.EndsWith($"Records/Edit/{r.Id}", admin.LastUrl);
        Assert.Contains("line one<br/>line two", await admin.Get($"Records/Current/{r.Id}"));
        var html = await admin.Get($"Records/EditHistory/{r.Id}");
        Assert.False(Ticked(html, s1));
        Assert.True(Ticked(html, s2));
    }

    /// <summary>A black greyscale PNG, uncompressed (about width × height bytes).</summary>
    static byte[] Png(int width, int height)
    {
        // Big-endian four bytes, made by reversing BitConverter's bytes, which assumes a
        // little-endian host.
        static byte[] Be(int v) => BitConverter.GetBytes(v).Reverse().ToArray();
        // A PNG chunk: the data length, then type and data, then the CRC over type and data.
        static IEnumerable<byte> Chunk(string type, byte[] data)
        {
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint c = ~0u; // CRC-32
            // Bitwise reflected CRC: -(c & 1) is all ones when the low bit is set and zero
            // otherwise, so the polynomial is XORed in only then; the register starts at all ones
            // and is inverted at the end.
            foreach (var b in body) { c ^= b; for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320u & (uint)-(int)(c & 1)); }
            return Be(data.Length).Concat(body).Concat(Be((int)~c));
        }
        var pixels = new MemoryStream();
        // NoCompression still writes the zlib header, stored blocks and checksum that IDAT needs;
        // leaveOpen keeps pixels readable after the using block flushes it.
        using (var z = new ZLibStream(pixels, CompressionLevel.NoCompression, true))
            z.Write(new byte[(width + 1) * height]); // each row: filter byte 0 and its pixels
        // The PNG signature, then IHDR with width, height, bit depth 8, colour type 0 (greyscale)
        // and zero compression, filter and interlace, then IDAT, then IEND with no data.
        return new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }.Concat(Chunk("IHDR", Be(width).Concat(Be(height)).Concat(new byte[] { 8, 0, 0, 0, 0 }).ToArray()))
            .Concat(Chunk("IDAT", pixels.ToArray())).Concat(Chunk("IEND", [])).ToArray();
    }

    [Fact]
    public async Task PhotoIsResizedCaptionedHiddenFromClientsAndDeleted()
    {
        var admin = await Site.SuperAdmin();
        var client = await Rec.Client(admin);
        var r = await Rec.Record(admin, client.Id);
        // 6 MB, over ASP.NET's default request limit of 4 MB
        var upload = new MultipartFormDataContent { { new StringContent(r.Id.ToString()), "recordId" }, { new ByteArrayContent(Png(2000, 3000)), "file", "tall.png" } };
        (await admin.Send(new HttpRequestMessage(HttpMethod.Post, "Records/Upload") { Content = upload })).Dispose();
        var html = await admin.Get($"Records/EditHistory/{r.Id}");
        // The photo's Guid comes from its photoDivId_ element, and its image path, under the seed
        // lot Guid, from the img src.
        var photo = Regex.Match(html, "photoDivId_([0-9a-f-]{36})").Groups[1].Value;
        var src = Regex.Match(html, $"src=\"/(PhotoGallery/{r.Guid}/[^\"]+\\.jpg)\"").Groups[1].Value;
        using var img = await admin.Send(new HttpRequestMessage(HttpMethod.Get, src));
        var jpeg = await img.Content.ReadAsByteArrayAsync();
        // Finds the first baseline frame marker FF C0; after the two marker bytes, two length
        // bytes and one precision byte, bytes 5 and 6 hold the height big-endian, expected to be
        // 1080 for the 3000-pixel-tall upload.
        int sof = Enumerable.Range(0, jpeg.Length - 1).First(i => jpeg[i] == 0xFF && jpeg[i + 1] == 0xC0);
        Assert.Equal(1080, jpeg[sof + 5] << 8 | jpeg[sof + 6]);

        var edit = await admin.Get($"records/Photos/Edit/{r.Id}/True/{photo}");
        // Keeps every named input with a value from the edit form, HTML-decoded, and replaces only
        // Caption and ClientVisible, so the hidden keys post back unchanged.
        var fields = Regex.Matches(edit, "name=\"(\\w+)\"[^>]*value=\"([^\"]*)\"").Select(m => (m.Groups[1].Value, System.Net.WebUtility.HtmlDecode(m.Groups[2].Value)))
            .Where(f => f.Item1 is not "Caption" and not "ClientVisible").Append(("Caption", "North field")).Append(("ClientVisible", "true"));
        // With HistoryDate set to notadate the save must fail and the response must still be the
        // photo edit page; the next post, with the real date, saves.
        Assert.Contains("Photo of " + r.Lot, await admin.Post($"records/Photos/Edit/{r.Id}/True/{photo}", fields.Select(f => f.Item1 == "HistoryDate" ? (f.Item1, "notadate") : f).ToArray()));
        await admin.Post($"records/Photos/Edit/{r.Id}/True/{photo}", fields.ToArray());
        Assert.Contains("North field", await admin.Get($"Records/EditHistory/{r.Id}"));

        var site = await Rec.LogOn(client.Name);
        Assert.Contains("North field", await site.Get($"Records/Current/{r.Id}"));
        // The value is the photo Guid followed by &ncv; after it the client no longer sees the
        // caption.
        await admin.Post("Records/UpdatePhotoForClientVisbility", ("inputValue", photo + "&ncv"));
        Assert.DoesNotContain("North field", await site.Get($"Records/Current/{r.Id}"));
        await admin.Post("Records/DeletePhoto", ("inputValue", photo));
        Assert.DoesNotContain(photo, await admin.Get($"Records/EditHistory/{r.Id}"));
    }

    [Fact]
    public async Task SublotCopiesFieldsAndScouts()
    {
        var admin = await Site.SuperAdmin();
        var client = await Rec.Client(admin);
        var scout = await Rec.Scout(admin);
        var r = await Rec.Record(admin, client.Id, scout);
        Assert.Contains($"Create sublot of {r.Lot}", await admin.Get($"Records/CreateSublot/{r.Guid}"));
        var sub = r.Lot + "-S";
        var list = await admin.Post($"Records/CreateSublot/{r.Guid}", ("ParentSeedLotId", r.Guid), ("SeedLot", sub));
        Assert.Contains("Sublot created successfully", list);
        var id = Regex.Match(Rec.Row(list, sub), @"Current/(\d+)").Groups[1].Value;
        var html = await admin.Get($"Records/EditHistory/{id}");
        // The sublot's edit page shows the parent's male line code, ticks the parent's scout and
        // selects the parent's client, so these fields were copied.
        Assert.Contains("LM-" + r.Lot, html);
        Assert.True(Ticked(html, scout));
        Assert.Matches($"selected=\"selected\" value=\"{client.Id}\"", html);
    }
}

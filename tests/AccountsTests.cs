/*
 * Account tests run against the site over HTTP: a super admin from Site.SuperAdmin creates
 * accounts through the Accounts/Create form, and new Site instances sign in as them to show what
 * each account can and cannot do. CreateAccount recovers a new account's Guid by reading its Edit
 * link from the list the create post returns. The tests cover sign-in with a return URL, changing
 * and resetting passwords, listing, duplicate names, editing, and deleting and undeleting.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

public class AccountsTests
{
    const string Pwd = "Pass!1234";

    // creates an account; gives its name and id (from its Edit link)
    internal static async Task<(string Name, string Id)> CreateAccount(Site admin, string role)
    {
        var name = Site.Unique(role.ToLower());
        var html = await admin.Post("Accounts/Create", ("UserName", name), ("Email", name + "@x.org"), ("Password", Pwd), ("role", role));
        // Singleline lets .*? cross lines to the first Accounts/Edit link after the account's name
        // cell; {{36}} is a literal {36}, the length of a Guid string; no match gives an empty id.
        return (name, Regex.Match(html, $@"<td>{name}</td>.*?Accounts/Edit/([0-9a-f-]{{36}})", RegexOptions.Singleline).Groups[1].Value);
    }

    static async Task<bool> SignsIn(string user, string pwd)
    {
        var site = new Site();
        await site.LogOn(user, pwd);
        // Success is judged only by the final URL: any page but LogOn counts as signed in.
        return !site.LastUrl.Contains("LogOn");
    }

    [Fact]
    public async Task SignInHonoursReturnUrlAndRefusesWrongPasswordAndSignOut()
    {
        var (name, _) = await CreateAccount(await Site.SuperAdmin(), "User");
        Assert.False(await SignsIn(name, "wrong!pwd"));
        var site = new Site();
        // returnUrl is the encoded /Accounts/ChangePassword, where a successful sign-in must land;
        // after LogOff the same page must send the visitor back to LogOn.
        await site.Post("Accounts/LogOn?returnUrl=%2FAccounts%2FChangePassword", ("UserName", name), ("Password", Pwd));
        Assert.EndsWith("/Accounts/ChangePassword", site.LastUrl);
        await site.Get("Accounts/LogOff");
        await site.Get("Accounts/ChangePassword");
        Assert.Contains("Accounts/LogOn", site.LastUrl);
    }

    [Fact]
    public async Task ChangePassword()
    {
        var (name, _) = await CreateAccount(await Site.SuperAdmin(), "Client");
        var site = new Site();
        await site.LogOn(name, Pwd);
        // The wrong old password is refused first, so the password only changes on the second
        // post.
        Assert.Contains("The current password is incorrect", await site.Post("Accounts/ChangePassword", ("OldPassword", "nope!123"), ("NewPassword", "New!5678")));
        Assert.Contains("changed successfully", await site.Post("Accounts/ChangePassword", ("OldPassword", Pwd), ("NewPassword", "New!5678")));
        Assert.True(await SignsIn(name, "New!5678"));
        Assert.False(await SignsIn(name, Pwd));
    }

    [Fact]
    public async Task OnlySuperAdminResetsPasswords()
    {
        var sa = await Site.SuperAdmin();
        var (admin, _) = await CreateAccount(sa, "Admin");
        var (client, _) = await CreateAccount(sa, "Client");
        var other = new Site();
        await other.LogOn(admin, Pwd);
        // An Admin, not the super admin, is refused the reset.
        Assert.Contains("You are not authorized to use this", await other.Press("Accounts/ResetPassword/" + client, "Accounts/ResetPassword/" + client));
        // reset until the new password holds markup ("<" and a letter), which request validation refuses by default
        string html = "", pwd = "";
        // Each reset gives a new generated password, shown HTML-encoded after "New password:"; up
        // to 300 resets are tried for one holding "<" and a letter, and if none does the
        // Assert.Matches below fails.
        for (int i = 0; i < 300 && !Regex.IsMatch(pwd, "<[A-Za-z]"); i++)
            pwd = WebUtility.HtmlDecode(Regex.Match(html = await sa.Press("Accounts/ResetPassword/" + client, "Accounts/ResetPassword/" + client), "New password: (.*?)</div>").Groups[1].Value);
        Assert.Matches("<[A-Za-z]", pwd);
        // The decoded password must not appear raw in the page, so the page has to encode it.
        Assert.DoesNotContain(pwd, html);
        Assert.Contains("Reset the password of " + client, await sa.Get("Accounts/ResetPassword/" + client)); // a plain link resets nothing
        // Signing in and changing the password with this markup-bearing value rely on Password and
        // OldPassword allowing HTML.
        Assert.True(await SignsIn(client, pwd));
        var site = new Site();
        await site.LogOn(client, pwd);
        Assert.Contains("changed successfully", await site.Post("Accounts/ChangePassword", ("OldPassword", pwd), ("NewPassword", "New!5678")));
    }

    [Fact]
    public async Task ListsAccountsAndDeletedAccounts()
    {
        var sa = await Site.SuperAdmin();
        var (name, _) = await CreateAccount(sa, "Client");
        var html = await sa.Get("Accounts/Index");
        // Name, email and role must sit in adjacent cells of one row, and the reset link uses the
        // account name rather than its Guid.
        Assert.Contains($"<td>{name}</td><td>{name}@x.org</td><td>Client</td>", html);
        Assert.Contains("Accounts/ResetPassword/" + name, html);
        Assert.DoesNotContain(name, await sa.Get("Accounts/Deleted"));
    }

    [Fact]
    public async Task CreateAccountRefusesDuplicateName()
    {
        var sa = await Site.SuperAdmin();
        var (name, id) = await CreateAccount(sa, "Admin");
        Assert.NotEqual("", id);
        Assert.True(await SignsIn(name, Pwd));
        Assert.Contains("Account name already exists", await sa.Post("Accounts/Create", ("UserName", name), ("Email", "e@x.org"), ("Password", Pwd), ("role", "User")));
    }

    [Fact]
    public async Task EditAccountEmailAndRole()
    {
        var sa = await Site.SuperAdmin();
        var (name, id) = await CreateAccount(sa, "Client");
        Assert.Contains($"value=\"{name}@x.org\"", await sa.Get("Accounts/Edit/" + id));
        // The post answers with the accounts list, whose row must show the new email and role.
        var html = await sa.Post("Accounts/Edit/" + id, ("UserId", id), ("UserName", name), ("Email", "new" + name + "@x.org"), ("role", "User"));
        Assert.Contains($"<td>{name}</td><td>new{name}@x.org</td><td>User</td>", html);
    }

    [Fact]
    public async Task DeletedAccountCannotSignInUntilUndeleted()
    {
        var sa = await Site.SuperAdmin();
        var (name, id) = await CreateAccount(sa, "Client");
        await Rec.Scout(sa); // Records/Create needs an active scout
        // An active client appears as an option value in the record form; deleting it removes it
        // there, blocks sign-in and lists it under Deleted, and a plain GET of UnDelete restores
        // all three.
        Assert.Contains($"value=\"{id}\"", await sa.Get("Records/Create"));
        Assert.Contains("successfully deleted", await sa.Press("Accounts/Index", "Accounts/Delete/" + id));
        Assert.Contains("Accounts/UnDelete/" + id, await sa.Get("Accounts/Deleted"));
        Assert.DoesNotContain($"value=\"{id}\"", await sa.Get("Records/Create"));
        Assert.False(await SignsIn(name, Pwd));
        Assert.Contains("successfully undeleted", await sa.Get("Accounts/UnDelete/" + id));
        Assert.Contains("Accounts/Delete/" + id, await sa.Get("Accounts/Index"));
        Assert.Contains($"value=\"{id}\"", await sa.Get("Records/Create"));
        Assert.True(await SignsIn(name, Pwd));
    }
}

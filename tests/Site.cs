/*
 * Each Site holds its own HttpClient and cookie container, so every instance is a separate
 * session; LogOn stores the login cookie for the calls that follow. Get, Post and Press all reach
 * Send, which records the final URL and status after redirects for the tests to check. The
 * assembly attribute turns off xUnit parallel runs, so tests share the one running site one at a
 * time.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One browser-like session (own cookies) against the site started by test.sh.</summary>
public class Site
{
    /// <summary>
    /// The SITE_URL environment variable overrides the default base address.
    /// </summary>
    public static readonly Uri Base = new(Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8091/");
    /// <summary>
    /// Redirects are followed, so a post that redirects returns the target page's HTML.
    /// </summary>
    readonly HttpClient http = new(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true })
        { BaseAddress = Base, Timeout = TimeSpan.FromSeconds(120) };

    /// <summary>Final URL of the last response, after redirects.</summary>
    public string LastUrl { get; private set; } = "";
    public HttpStatusCode LastStatus { get; private set; }

    /// <summary>
    /// Adds the first 8 hex digits of a new GUID, e.g. "lot" plus 8 characters, 11 in all.
    /// </summary>
    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    public static async Task<Site> SuperAdmin()
    {
        var site = new Site();
        // SUPERADMIN_PWD overrides the built-in password.
        await site.LogOn("superadmin", Environment.GetEnvironmentVariable("SUPERADMIN_PWD") ?? "ChangeMe!2026");
        return site;
    }

    public Task<string> LogOn(string user, string password) =>
        Post("Accounts/LogOn", ("UserName", user), ("Password", password));

    /// <summary>
    /// The leading slash is trimmed so the path resolves under Base; a rooted path would drop any
    /// path Base carries.
    /// </summary>
    public Task<string> Get(string path) => Text(new HttpRequestMessage(HttpMethod.Get, path.TrimStart('/')));

    public Task<string> Post(string path, params (string, string)[] form) =>
        Text(new HttpRequestMessage(HttpMethod.Post, path.TrimStart('/'))
        {
            Content = new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)))
        });

    /// <summary>Presses the button of the page's form that posts to <paramref name="action"/>, with its hidden inputs
    /// (the anti-forgery token among them), as a browser does.</summary>
    public async Task<string> Press(string page, string action)
    {
        // The action attribute must open the form tag; Escape keeps its dots and slashes literal.
        // With no such form, nothing is posted.
        var form = Regex.Match(await Get(page), $"<form action=\"/{Regex.Escape(action)}\".*?</form>", RegexOptions.Singleline).Value;
        // Only hidden inputs written as name, type, value in that order are sent.
        return await Post(action, Regex.Matches(form, "<input name=\"([^\"]+)\" type=\"hidden\" value=\"([^\"]*)\"")
            .Select(m => (m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value))).ToArray());
    }

    public async Task<HttpResponseMessage> Send(HttpRequestMessage request)
    {
        var response = await http.SendAsync(request);
        // After redirects the response's request message holds the final address.
        LastUrl = response.RequestMessage?.RequestUri?.ToString() ?? "";
        LastStatus = response.StatusCode;
        return response;
    }

    async Task<string> Text(HttpRequestMessage request)
    {
        // The response is disposed once its body has been read.
        using var response = await Send(request);
        return await response.Content.ReadAsStringAsync();
    }
}

/*
 * Checks that an anonymous request for the root ends on the log-on page while Home/Privacy answers
 * 200 without signing in.
 */
using System.Net;
using Xunit;

public class HomeTests
{
    [Fact]
    public async Task HomeRedirectsToLogOnAndPrivacyIsPublic()
    {
        var site = new Site();
        await site.Get("/");
        Assert.Contains("Accounts/LogOn", site.LastUrl);
        await site.Get("Home/Privacy");
        Assert.Equal(HttpStatusCode.OK, site.LastStatus);
    }
}

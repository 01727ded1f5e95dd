using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;

namespace PelveTix.PIM.Tests;

/// <summary>Signing in and posting forms the way a browser does, antiforgery token included.</summary>
public static class TestClientExtensions
{
    /// <summary>A client signed in as the given test user, following no redirects.</summary>
    public static async Task<HttpClient> SignedInClientAsync(this PIMAppFactory factory, string userName = "vg.admin")
    {
        var client = factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var response = await client.PostFormAsync("/Account/Login", "/Account/Login",
            new Dictionary<string, string> { ["userName"] = userName, ["password"] = "pim-test" });
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return client;
    }

    /// <summary>Reads the antiforgery token of the form on formPageUrl and posts the fields with it.</summary>
    public static async Task<HttpResponseMessage> PostFormAsync(this HttpClient client, string formPageUrl, string postUrl, Dictionary<string, string> fields)
    {
        var content = new Dictionary<string, string>(fields) { ["__RequestVerificationToken"] = await client.AntiforgeryTokenAsync(formPageUrl) };
        return await client.PostAsync(postUrl, new FormUrlEncodedContent(content));
    }

    /// <summary>The antiforgery token of the form on formPageUrl, for a post that is not a plain form (a file upload).</summary>
    public static async Task<string> AntiforgeryTokenAsync(this HttpClient client, string formPageUrl)
    {
        var page = await client.GetStringAsync(formPageUrl);
        return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
    }
}

/*
 * Smoke tests against the shared running app: one reads the pim Swagger JSON and checks that three
 * route keys appear under "paths", the other signs in and checks the login page for the admin name
 * and a menu entry.
 */
using System.Text.Json;

namespace PelveTix.PIM.Tests;

[Collection(nameof(PIMAppCollection))]
public class StartTests(PIMAppFactory factory)
{
    [Fact]
    public async Task Swagger_document_lists_the_pim_and_custom_api_routes()
    {
        var json = await factory.CreateClient().GetStringAsync("/swagger/pim/swagger.json");
        var paths = JsonDocument.Parse(json).RootElement.GetProperty("paths").EnumerateObject().Select(x => x.Name).ToList();

        Assert.Contains("/api/pim/vendorproducts", paths);
        Assert.Contains("/api/pim/exporttemplate/{templateId}/vendors", paths);
        Assert.Contains("/api/custom/PIMSampleAuthApi/SimplestBasicAuth", paths);
    }

    [Fact]
    public async Task Signed_in_admin_sees_the_pim_menu()
    {
        var client = await factory.SignedInClientAsync();
        var page = await client.GetStringAsync("/Account/Login");

        Assert.Contains("Signed in as <strong>vg.admin</strong>", page);
        // The Replace removes an icon's closing tag and the space after it, so "</i> Product
        // variants<" becomes ">Product variants<".
        Assert.Contains(">Product variants<", page.Replace("</i> ", ">"));
    }
}

/*
 * Starts the real program in the Development environment, with its content root at the server
 * project, and points both connection strings at SQLite files in a new temp folder, so each
 * factory has databases of its own. Tests take services through Get and must dispose the scope it
 * returns. Disposal stops the host, clears the SQLite pools so the files are released and then
 * deletes the folder; PIMAppCollection lets xUnit share one instance.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PelveTix.PIM.Server;

namespace PelveTix.PIM.Tests;

/// <summary>
/// The program as it starts (Development: demo and test data loaded), on SQLite files of its own.
/// </summary>
public class PIMAppFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// The tenant of the signed-in test user, as its tid claim shows.
    /// </summary>
    public const string TestTenant = "VGTEST_PelveTix_Tenant_VegetableGrower";

    /// <summary>
    /// "N" formats the Guid as 32 hex digits without dashes, giving every factory a folder of its
    /// own.
    /// </summary>
    private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "pim-tests-" + Guid.NewGuid().ToString("N"));

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Walks up to the folder holding a .sln file and uses the server project below it, so that
        // project's views and settings files are found.
        builder.UseSolutionRelativeContentRoot("src/PelveTix.PIM.Server", "*.sln");
        builder.UseEnvironment("Development");
        // These values are added after the project's settings files, so they override its
        // connection strings.
        builder.ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string>
        {
            ["ConnectionStrings:Base"] = $"Data Source={Path.Combine(_dataFolder, "base.db")}",
            ["ConnectionStrings:PIM"] = $"Data Source={Path.Combine(_dataFolder, "pim.db")}"
        }));
    }

    /// <summary>A service of the started program, from a scope of its own.</summary>
    public T Get<T>(out IServiceScope scope)
    {
        // The caller owns the scope and disposes it, which also disposes the scoped services it
        // resolved.
        scope = Services.CreateScope();
        return scope.ServiceProvider.GetRequiredService<T>();
    }

    protected override void Dispose(bool disposing)
    {
        // The host is stopped first so it closes its connections; the pools are cleared next
        // because pooled SQLite connections keep the files open and the delete would fail.
        base.Dispose(disposing);
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        // An IOException leaves the folder in place instead of failing the test run.
        try { Directory.Delete(_dataFolder, true); } catch (IOException) { }
    }
}

[CollectionDefinition(nameof(PIMAppCollection))]
public class PIMAppCollection : ICollectionFixture<PIMAppFactory>
{
}

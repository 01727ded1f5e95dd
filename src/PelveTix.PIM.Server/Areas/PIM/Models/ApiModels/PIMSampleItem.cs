using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ApiModels;

/// <summary>
/// This class is a demo of what a ViewModel could be. You should define all your ViewModel in the ViewModel folder. This ViewModel class is just an example.
/// Explaining Metadata:
/// Required - tells us that the property is required.
/// DefaultValue - Provides the default value to be used by the documentation
/// It's also good practice to add a decription to the ViewModel so that the tools that build on top of the documentation such as frontend generators and test generators can use this type of metadata
/// More examples here:
/// https://learn.microsoft.com/en-us/aspnet/web-api/overview/testing-and-debugging/getting-started-with-aspnet-web-api-help-pages
/// For XML comments support here:
/// https://learn.microsoft.com/en-us/aspnet/core/web-api/action-return-types?view=aspnetcore-6.0
/// More elaborate Swagger documentation for .NET (not just for API):
/// https://learn.microsoft.com/en-us/aspnet/core/web-api/using-openapi-support-for-api-documentation
/// How to customize your Swagger documentation with custom CSS etc.:
/// https://learn.microsoft.com/en-us/aspnet/core/tutorials/getting-started-with-swashbuckle?view=aspnetcore-6.0&tabs=net-core-cli#swagger-ui
/// </summary>
public class PIMSampleItem
{
    /// <summary>
    /// DefaultValue only feeds the documentation and does not set the property, so a new item has
    /// Id 0. Required on a value type never fails once the object exists, because 0 is not null.
    /// </summary>
    [Required]
    [DefaultValue(1)]
    public long Id { get; set; }

    /// <summary>
    /// It can be pretty good to add additional descriptions to the properties of your ViewMoldel to increase readability of the Swagger-page.
    /// </summary>
    [Required]
    [DefaultValue("Name")]
    public string Name { get; set; }
    /// <summary>
    /// The same holds for bool. false is a value, so Required passes, and a new item starts false,
    /// not true.
    /// </summary>
    [Required]
    [DefaultValue(true)]
    public bool IsComplete { get; set; }
    /// <summary>
    /// The property still starts null, not the documented empty string.
    /// </summary>
    [DefaultValue("")]
    public string? Description { get; set; }
    [DefaultValue("CustomProperty")]
    public string? CustomProperty { get; set; }
}

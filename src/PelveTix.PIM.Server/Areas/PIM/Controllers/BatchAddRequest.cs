/*
 * Request body that pairs a list of ids with one target entity id.
 */
namespace PelveTix.PIM.Server.Areas.PIM.Controllers;

public class BatchAddRequest
{
    public List<string> Ids { get; set; }
    public string EntityId { get; set; }
}

/*
 * Reports one publish outcome: a success flag, a name, details and the published group.
 */
namespace SelteRia.Model;

public class PublishResult
{
    public bool Success { get; set; }
    public string Name { get; set; }
    public string Details { get; set; }
    public string PublishedGroup { get; set; }
}

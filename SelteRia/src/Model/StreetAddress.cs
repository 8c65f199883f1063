/*
 * Holds a street address with two lines, city and postcode, and State and Country as optional
 * integer codes.
 */
namespace SelteRia.Model;

public class StreetAddress
{
    public int ID { get; set; }
    public string Line1 { get; set; }
    public string Line2 { get; set; }
    public string City { get; set; }
    public int? State { get; set; }
    public int? Country { get; set; }
    public string Postcode { get; set; }
}

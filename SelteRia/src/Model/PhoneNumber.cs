/*
 * Holds a phone number with its ID and a NumberType taken from NORLAVEX_Number.
 */
using static SelteRia.Model.NORLAVEX_Number;
namespace SelteRia.Model;

public class PhoneNumber
{
    public int ID { get; set; }
    public NumberType Type { get; set; }
    public string Number { get; set; }
}

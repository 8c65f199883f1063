/*
 * Plain holder for an email address with its ID and a primary-address flag.
 */
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;


namespace SelteRia.Model
{
    public class EmailAddress
    {
        public int ID { get; set; }
        public bool Primary { get; set; }
        public string Address { get; set; }
    }
}

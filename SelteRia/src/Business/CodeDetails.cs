/*
 * Holds a code's id, text, name parts and sort order, with no behaviour.
 */
namespace SelteRia.Business
{
    public class CodeDetails
    {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int Order { get; set; }

    }
}

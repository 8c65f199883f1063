/*
 * Adds nullable RecycledBy and RecycledOn members, so either can be left unset.
 */
namespace SelteRia.Model
{
    public interface IRecyclable
    {
        public int? RecycledBy { get; set; }
        public System.DateTime? RecycledOn { get; set; }
    }
}

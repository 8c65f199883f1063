/*
 * Pairs a task id with the name of the database it belongs to.
 */
namespace SelteRia.Data.Model
{
    public class TaskMessage
    {
        public int TaskId { get; set; }
        public string DbName { get; set; }
    }
}

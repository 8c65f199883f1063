/*
 * Entity with a Guid key and an optional Database name string.
 */
using System.ComponentModel.DataAnnotations; 

namespace SelteRia.DBData.Authentication.Model
{
    public class Export
    {
        [Key]
        public Guid Id { get; set; }

        public string? Database { get; set; }
    }
}

/*
 * Entity with a Guid key and an optional Database string, the same shape as Export.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web; 
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Authentication.Model
{
    public class ParentConfirmation
    {
        [Key]
        public Guid Id { get; set; }

        public string? Database { get; set; }
    }
}

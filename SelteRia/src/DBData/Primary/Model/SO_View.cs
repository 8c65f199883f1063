/*
 * Maps a row that places a Field string at position OrderNo inside a numbered View for one
 * SO_File; the file navigation is JsonIgnore, so serialization stays on these columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("SO_View")]
[Index("SO_FileID", Name = "IX_SO_View_File")]
public class SO_View
{
    [Key]
    public long ID { get; set; }

    public int SO_FileID { get; set; }

    public int View { get; set; }

    public string Field { get; set; }

    public int OrderNo { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    [ForeignKey("SO_FileID")]
    [InverseProperty("Views")]
    public virtual SO_File SO_File { get; set; }
}

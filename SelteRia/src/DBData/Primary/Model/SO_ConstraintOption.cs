/*
 * Maps a join row of SO_ConstraintOption that links one SO_Constraint to one SO_Option. Both ID
 * columns are marked as key, so the pair identifies the row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
  [Table("SO_ConstraintOption")]
  public class SO_ConstraintOption
  {
    [Key]
    public long SO_ConstraintID { get; set; }
    [Key]
    public long SO_OptionID { get; set; }

    [InverseProperty("Options")]
    public virtual SO_Constraint Constraint { get; set; }
    [InverseProperty("Constraints")]
    public virtual SO_Option Option { get; set; }
  }
}

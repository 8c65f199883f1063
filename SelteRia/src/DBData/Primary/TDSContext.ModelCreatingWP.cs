/*
 * Maps three link entities for Entity Framework Core, each joining two parent rows through a
 * composite primary key made of both foreign keys. Every relationship names its database
 * constraint, and no delete cascades in the database, so linked rows must be removed before their
 * parent.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary;
public partial class TDSContext : DbContext
{
	private void OnModelCreatingWP(ModelBuilder modelBuilder)
	{
		modelBuilder.Entity<WP_ConstraintSubject>(entity =>
		{
			// The key pair makes each constraint-subject link unique, so adding the same pair
			// twice is a key conflict.
			entity.HasKey(e => new { e.WP_ConstraintID, e.WP_SubjectID });

			entity.HasOne(d => d.WP_Constraint)
				.WithMany(p => p.WP_ConstraintSubjects)
				.HasForeignKey(d => d.WP_ConstraintID)
				.OnDelete(DeleteBehavior.ClientSetNull)
				.HasConstraintName("FK_WP_ConstraintSubject_WP_Constraint");

			entity.HasOne(d => d.WP_Subject)
				.WithMany(p => p.WP_ConstraintSubjects)
				.HasForeignKey(d => d.WP_SubjectID)
				.OnDelete(DeleteBehavior.ClientSetNull)
				.HasConstraintName("FK_WP_ConstraintSubject_WP_Subject");
		});
		modelBuilder.Entity<WP_FileUser>(entity =>
		{
			entity.HasKey(e => new { e.WP_FileID, e.WP_UserID });

			// Unlike the other relationships here, ClientNoAction leaves tracked file-user rows
			// untouched in memory when their file is deleted, so the database constraint rejects
			// the delete while links remain.
			entity.HasOne(d => d.WP_File)
				.WithMany(p => p.WP_FileUsers)
				.HasForeignKey(d => d.WP_FileID)
				.OnDelete(DeleteBehavior.ClientNoAction)
				.HasConstraintName("FK_FileUser_WP_File");

			entity.HasOne(d => d.WP_User)
				.WithMany(p => p.WP_FileUsers)
				.HasForeignKey(d => d.WP_UserID)
				.OnDelete(DeleteBehavior.ClientSetNull)
				.HasConstraintName("FK_FileUser_WP_User");
		});
		modelBuilder.Entity<WP_RestrictedClass>(entity =>
		{
			// The key lists the student before the class, the reverse of the order in which the
			// relationships below are declared.
			entity.HasKey(e => new { e.WP_StudentID, e.WP_ClassID });

			entity.HasOne(d => d.WP_Class)
				.WithMany(p => p.WP_RestrictedClasses)
				.HasForeignKey(d => d.WP_ClassID)
				.OnDelete(DeleteBehavior.ClientSetNull)
				.HasConstraintName("FK_WP_RestrictedClass_WP_Class");

			entity.HasOne(d => d.WP_Student)
				.WithMany(p => p.WP_RestrictedClasses)
				.HasForeignKey(d => d.WP_StudentID)
				.OnDelete(DeleteBehavior.ClientSetNull)
				.HasConstraintName("FK_WP_RestrictedClass_WP_Student");
		});
	}

}

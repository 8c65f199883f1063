/*
 * These methods describe, in EF Core's fluent API, how seven link tables map to the database. Each
 * one sets a composite primary key made of two columns and wires two relationships, with fixed
 * constraint names, from the link row to its parent rows. Only TDSContext can reach them, because
 * EntityConfigurations is a private nested class, and each method receives the builder for one
 * entity type. The methods share no state, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SelteRia.DBData.Primary.Model;
using Microsoft.AspNetCore.Http;
using System.Linq.Expressions;
using System.Data.Common;

namespace SelteRia.DBData.Primary;

public partial class TDSContext : DbContext
{
    private sealed partial class EntityConfigurations
    {
        /// <summary>
        /// Maps the archived record of a teacher who cannot take a given yard duty session.
        /// </summary>
        internal void ConfigureArchiveTeacherYardDutyUnavailable(EntityTypeBuilder<Archive_TeacherYardDutyUnavailable> entity)
        {
            // One row per teacher and session pair: a second row with TeacherID 5 and
            // YardDutySessionID 12 would clash on this key.
            entity.HasKey(e => new { e.TeacherID, e.YardDutySessionID }).HasName("PK_TeacherYardDutyUnavailables_Archive");
            // ClientSetNull leaves the database constraint with no cascading action. Deleting an
            // archived teacher that still has rows here is therefore refused until those rows are
            // removed. The explicit expression casts only choose the overload; the mapping is the
            // same as with plain lambdas.
            entity.HasOne((System.Linq.Expressions.Expression<Func<Archive_TeacherYardDutyUnavailable, Archive_Teacher>>)((Archive_TeacherYardDutyUnavailable d) => d.Teacher)).WithMany((System.Linq.Expressions.Expression<Func<Archive_Teacher, IEnumerable<Archive_TeacherYardDutyUnavailable>>>)((Archive_Teacher p) => p.Archive_TeacherYardDutyUnavailables)).HasForeignKey((System.Linq.Expressions.Expression<Func<Archive_TeacherYardDutyUnavailable, object>>)((Archive_TeacherYardDutyUnavailable d) => d.TeacherID)).OnDelete(DeleteBehavior.ClientSetNull).HasConstraintName("FK_TeacherYardDutyUnavailablesArchive_TeachersArchive");
            entity.HasOne((System.Linq.Expressions.Expression<Func<Archive_TeacherYardDutyUnavailable, Archive_YardDutySession>>)((Archive_TeacherYardDutyUnavailable d) => d.YardDutySession)).WithMany((System.Linq.Expressions.Expression<Func<Archive_YardDutySession, IEnumerable<Archive_TeacherYardDutyUnavailable>>>)((Archive_YardDutySession p) => p.Archive_TeacherYardDutyUnavailables)).HasForeignKey((System.Linq.Expressions.Expression<Func<Archive_TeacherYardDutyUnavailable, object>>)((Archive_TeacherYardDutyUnavailable d) => d.YardDutySessionID)).OnDelete(DeleteBehavior.ClientSetNull).HasConstraintName("FK_TeacherYardDutyUnavailablesArchive_YardDutySessionsArchive");
        }

        internal void ConfigureArchiveYardDutyAreaUnavailable(EntityTypeBuilder<Archive_YardDutyAreaUnavailable> entity)
        {
            // The key pairs a teacher with an area, so a teacher's unavailability for one area is
            // stored once, whatever the session.
            entity.HasKey(e => new { e.TeacherID, e.YardDutyAreaID }).HasName("PK_YardDutyAreaUnavailables_Archive");
            entity.HasOne((System.Linq.Expressions.Expression<Func<Archive_YardDutyAreaUnavailable, Archive_Teacher>>)((Archive_YardDutyAreaUnavailable d) => d.Teacher)).WithMany((System.Linq.Expressions.Expression<Func<Archive_Teacher, IEnumerable<Archive_YardDutyAreaUnavailable>>>)((Archive_Teacher p) => p.Archive_YardDutyAreaUnavailables)).HasForeignKey((System.Linq.Expressions.Expression<Func<Archive_YardDutyAreaUnavailable, object>>)((Archive_YardDutyAreaUnavailable d) => d.TeacherID)).OnDelete(DeleteBehavior.ClientSetNull).HasConstraintName("FK_YardDutyAreaUnavailablesArchive_TeachersArchive");
            // Deleting an archived yard duty area is refused while these rows still point at it,
            // for the same reason as the teacher link above.
            entity.HasOne((System.Linq.Expressions.Expression<Func<Archive_YardDutyAreaUnavailable, Archive_YardDutyArea>>)((Archive_YardDutyAreaUnavailable d) => d.YardDutyArea)).WithMany((System.Linq.Expressions.Expression<Func<Archive_YardDutyArea, IEnumerable<Archive_YardDutyAreaUnavailable>>>)((Archive_YardDutyArea p) => p.Archive_YardDutyAreaUnavailables)).HasForeignKey((System.Linq.Expressions.Expression<Func<Archive_YardDutyAreaUnavailable, object>>)((Archive_YardDutyAreaUnavailable d) => d.YardDutyAreaID)).OnDelete(DeleteBehavior.ClientSetNull).HasConstraintName("FK_YardDutyAreaUnavailablesArchive_YardDutyAreasArchive");
        }

        /// <summary>
        /// Maps a student's membership in a class.
        /// </summary>
        internal void ConfigureClassStudent(EntityTypeBuilder<CM_ClassStudent> entity)
        {
            // The key uses StudentKey, while the student relationship below uses WP_StudentID.
            // Uniqueness is enforced on the class and StudentKey pair, not on the foreign key
            // column.
            entity.HasKey(e => new { e.CM_ClassID, e.StudentKey });
            entity.HasOne((System.Linq.Expressions.Expression<Func<CM_ClassStudent, CM_Class>>)((CM_ClassStudent d) => d.CM_Class)).WithMany((System.Linq.Expressions.Expression<Func<CM_Class, IEnumerable<CM_ClassStudent>>>)((CM_Class p) => p.CM_ClassStudents)).HasForeignKey((System.Linq.Expressions.Expression<Func<CM_ClassStudent, object>>)((CM_ClassStudent d) => d.CM_ClassID)).OnDelete(DeleteBehavior.ClientSetNull).HasConstraintName("FK_CM_ClassStudent_Lesson");
            // No OnDelete is given here, so EF Core's default for this relationship applies. That
            // default depends on whether WP_StudentID is nullable in the model.
            entity.HasOne((System.Linq.Expressions.Expression<Func<CM_ClassStudent, WP_Student>>)((CM_ClassStudent d) => d.WP_Student)).WithMany((System.Linq.Expressions.Expression<Func<WP_Student, IEnumerable<CM_ClassStudent>>>)((WP_Student p) => p.CM_ClassStudents)).HasForeignKey((System.Linq.Expressions.Expression<Func<CM_ClassStudent, object>>)((CM_ClassStudent d) => d.WP_StudentID)).HasConstraintName("FK_CM_ClassStudent_WPStudent");
        }

        /// <summary>
        /// Maps which calendar a school has published.
        /// </summary>
        internal void ConfigureCalendarPublished(EntityTypeBuilder<DO_CalendarPublished> entity)
        {
            // SchoolID is both a key part and the foreign key of a one-to-one link below, which
            // gives each school at most one row here.
            entity.HasKey(e => new { e.SchoolID, e.CalendarID }).HasName("PK_CalendarPublished");
            entity.HasOne((System.Linq.Expressions.Expression<Func<DO_CalendarPublished, DO_Calendar>>)((DO_CalendarPublished d) => d.Calendar)).WithMany((System.Linq.Expressions.Expression<Func<DO_Calendar, IEnumerable<DO_CalendarPublished>>>)((DO_Calendar p) => p.DO_CalendarPublisheds)).HasForeignKey((System.Linq.Expressions.Expression<Func<DO_CalendarPublished, object>>)((DO_CalendarPublished d) => d.CalendarID)).OnDelete(DeleteBehavior.ClientSetNull).HasConstraintName("FK_CalendarPublished_Calendar");
            // HasForeignKey needs the generic argument because, in a one-to-one link, EF Core
            // cannot tell from the navigations which side holds the key. Naming
            // DO_CalendarPublished makes it the dependent, with SchoolID as its key.
            entity.HasOne((System.Linq.Expressions.Expression<Func<DO_CalendarPublished, School>>)((DO_CalendarPublished d) => d.School)).WithOne((System.Linq.Expressions.Expression<Func<School, DO_CalendarPublished>>)((School p) => p.DO_CalendarPublished)).HasForeignKey<DO_CalendarPublished>((System.Linq.Expressions.Expression<Func<DO_CalendarPublished, object>>)((DO_CalendarPublished d) => d.SchoolID)).OnDelete(DeleteBehavior.ClientSetNull).HasConstraintName("FK_CalendarPublished_School");
        }

        /// <summary>
        /// Maps which export files belong to which export bundle.
        /// </summary>
        internal void ConfigureExportBundleFile(EntityTypeBuilder<EXPORT_BundleFile> entity)
        {
            // The constraint name is passed exactly as it stands so that the model's key name
            // matches the one held in the database.
            entity.HasKey(e => new { e.ExportBundleId, e.ExportFileId }).HasName("PK__EXPORT_B__7D67EE462886C291");
            // Both foreign keys are part of the primary key and so cannot be null. This makes the
            // relationship required, and with no OnDelete EF Core's convention of cascading delete
            // applies: removing a bundle also removes its link rows.
            entity.HasOne((System.Linq.Expressions.Expression<Func<EXPORT_BundleFile, EXPORT_Bundle>>)((EXPORT_BundleFile d) => d.ExportBundle)).WithMany((System.Linq.Expressions.Expression<Func<EXPORT_Bundle, IEnumerable<EXPORT_BundleFile>>>)((EXPORT_Bundle p) => p.EXPORT_BundleFiles)).HasForeignKey((System.Linq.Expressions.Expression<Func<EXPORT_BundleFile, object>>)((EXPORT_BundleFile d) => d.ExportBundleId)).HasConstraintName("FK_EXPORT_BundleFile_ExportBundleId");
            entity.HasOne((System.Linq.Expressions.Expression<Func<EXPORT_BundleFile, EXPORT_File>>)((EXPORT_BundleFile d) => d.ExportFile)).WithMany((System.Linq.Expressions.Expression<Func<EXPORT_File, IEnumerable<EXPORT_BundleFile>>>)((EXPORT_File p) => p.EXPORT_BundleFiles)).HasForeignKey((System.Linq.Expressions.Expression<Func<EXPORT_BundleFile, object>>)((EXPORT_BundleFile d) => d.ExportFileId)).HasConstraintName("FK_EXPORT_BundleFile_ExportFileId");
        }

        /// <summary>
        /// Maps which attachments belong to which message.
        /// </summary>
        internal void ConfigureMessageAttachment(EntityTypeBuilder<Messaging_Message_Attachment> entity)
        {
            // A given attachment can be linked to the same message only once; the same attachment
            // may still appear on other messages.
            entity.HasKey(e => new { e.MessageId, e.AttachmentId }).HasName("PK__Messagin__3C3ECAD75986AB75");
            entity.HasOne((System.Linq.Expressions.Expression<Func<Messaging_Message_Attachment, Messaging_Attachment>>)((Messaging_Message_Attachment d) => d.Attachment)).WithMany((System.Linq.Expressions.Expression<Func<Messaging_Attachment, IEnumerable<Messaging_Message_Attachment>>>)((Messaging_Attachment p) => p.Messaging_Message_Attachments)).HasForeignKey((System.Linq.Expressions.Expression<Func<Messaging_Message_Attachment, object>>)((Messaging_Message_Attachment d) => d.AttachmentId)).OnDelete(DeleteBehavior.ClientSetNull).HasConstraintName("FK_Messaging_Message_Attachment_Messaging_Attachment");
            // Unlike the attachment side above, which uses ClientSetNull, this relationship has no
            // OnDelete. Because MessageId is a key part, it falls to EF Core's cascade convention,
            // so deleting a message takes its attachment links with it.
            entity.HasOne((System.Linq.Expressions.Expression<Func<Messaging_Message_Attachment, Messaging_Message>>)((Messaging_Message_Attachment d) => d.Message)).WithMany((System.Linq.Expressions.Expression<Func<Messaging_Message, IEnumerable<Messaging_Message_Attachment>>>)((Messaging_Message p) => p.Messaging_Message_Attachments)).HasForeignKey((System.Linq.Expressions.Expression<Func<Messaging_Message_Attachment, object>>)((Messaging_Message_Attachment d) => d.MessageId)).HasConstraintName("FK_Messaging_Message_Attachment_Messaging_Message");
        }

        /// <summary>
        /// Maps which messages belong to which notification.
        /// </summary>
        internal void ConfigureNotificationMessage(EntityTypeBuilder<Messaging_Notification_Message> entity)
        {
            // Each notification and message pair is stored once. The column order here,
            // NotificationId then MessageId, sets the order of the key columns.
            entity.HasKey(e => new { e.NotificationId, e.MessageId }).HasName("PK__Messagin__FC48EEDBEE5B6B25");
            entity.HasOne((System.Linq.Expressions.Expression<Func<Messaging_Notification_Message, Messaging_Message>>)((Messaging_Notification_Message d) => d.Message)).WithMany((System.Linq.Expressions.Expression<Func<Messaging_Message, IEnumerable<Messaging_Notification_Message>>>)((Messaging_Message p) => p.Messaging_Notification_Messages)).HasForeignKey((System.Linq.Expressions.Expression<Func<Messaging_Notification_Message, object>>)((Messaging_Notification_Message d) => d.MessageId)).OnDelete(DeleteBehavior.ClientSetNull).HasConstraintName("FK_Notification_Message_Messsage");
            // Both sides use ClientSetNull. Neither a notification nor a message can be deleted in
            // the database while link rows here still reference it.
            entity.HasOne((System.Linq.Expressions.Expression<Func<Messaging_Notification_Message, Messaging_Notification>>)((Messaging_Notification_Message d) => d.Notification)).WithMany((System.Linq.Expressions.Expression<Func<Messaging_Notification, IEnumerable<Messaging_Notification_Message>>>)((Messaging_Notification p) => p.Messaging_Notification_Messages)).HasForeignKey((System.Linq.Expressions.Expression<Func<Messaging_Notification_Message, object>>)((Messaging_Notification_Message d) => d.NotificationId)).OnDelete(DeleteBehavior.ClientSetNull).HasConstraintName("FK_Notification_Message_Notification");
        }
    }
}

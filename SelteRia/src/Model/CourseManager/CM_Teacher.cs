/*
 * Represents a teacher as a data contract whose DataMember properties are serialized. It can be
 * created empty or from the database teacher row. The conversion assigns the code and the four
 * name parts as they are, with nothing combined or trimmed, and marks each audit timestamp as UTC.
 */
using System;


namespace SelteRia.Model.CourseManager
{
	[System.Runtime.Serialization.DataContract]
	public class CM_Teacher
	{
		[System.Runtime.Serialization.DataMember]
		public long ID { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int FileID { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Code { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string PreferredName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string FirstName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string MiddleName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string LastName { get; set; }


		[System.Runtime.Serialization.DataMember]
		public DateTime CreatedOn { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int CreatedBy { get; set; }

		[System.Runtime.Serialization.DataMember]
		public DateTime EditedOn { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int EditedBy { get; set; }

		[System.Runtime.Serialization.DataMember]
		public DateTime? RecycledOn { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int? RecycledBy { get; set; }

		public CM_Teacher()
		{
			
		}


		/// <summary>
		/// Fills every property from the row; FileID comes from the CM_FileID column.
		/// </summary>
		public CM_Teacher(DBData.Primary.Model.CM_Teacher data)
		{
			ID = data.ID;
			FileID = data.CM_FileID;
			Code = data.Code;
			// Each name part is assigned on its own, so an empty or null part stays empty or null
			// here.
			PreferredName = data.PreferredName;
			FirstName = data.FirstName;
			MiddleName = data.MiddleName;
			LastName = data.LastName;

			// SpecifyKind keeps the clock time and only sets Kind to Utc, so no hours are added or
			// removed.
			CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
			CreatedBy = data.CreatedBy;
			EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
			EditedBy = data.EditedBy;
			// Guarding against null avoids the exception that .Value throws on an empty nullable,
			// so a teacher with no RecycledOn keeps null.
			RecycledOn = data.RecycledOn == null ? null : DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc);
			RecycledBy = data.RecycledBy;
		}
	}
}

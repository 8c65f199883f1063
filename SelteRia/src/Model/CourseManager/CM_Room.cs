/*
 * Represents a room as a data contract, so its DataMember properties are what gets serialized. It
 * can be built empty or from the database room row. The conversion keeps ID, code and name as they
 * are and marks the audit timestamps as UTC.
 */
using System;


namespace SelteRia.Model.CourseManager
{
	[System.Runtime.Serialization.DataContract]
	public class CM_Room
	{
		[System.Runtime.Serialization.DataMember]
		public long ID { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int FileID { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Code { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Name { get; set; }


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

		public CM_Room()
		{
			
		}


		/// <summary>
		/// Takes FileID from the row's CM_FileID column; the other fields map by name.
		/// </summary>
		public CM_Room(DBData.Primary.Model.CM_Room data)
		{
			ID = data.ID;
			FileID = data.CM_FileID;
			Code = data.Code;
			Name = data.Name;

			// Relabels the stored time as UTC without converting it, so the value stays the same
			// but its Kind changes.
			CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
			CreatedBy = data.CreatedBy;
			EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
			EditedBy = data.EditedBy;
			// A null RecycledOn passes through as null, so .Value is read only when a value
			// exists.
			RecycledOn = data.RecycledOn == null ? null : DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc);
			RecycledBy = data.RecycledBy;
		}
	}
}

/*
 * Represents a period as a data contract, so a DataContractSerializer writes every property marked
 * DataMember. An instance is either made empty and filled through its setters, or built from the
 * database row of the same name. The row's text and number fields are assigned unchanged, and its
 * timestamps are labelled as UTC.
 */
using System;


namespace SelteRia.Model.CourseManager
{
	[System.Runtime.Serialization.DataContract]
	public class CM_Period
	{
		[System.Runtime.Serialization.DataMember]
		public long ID { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int FileID { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long DayID { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Name { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int Number { get; set; }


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

		/// <summary>
		/// Parameterless so callers and serializers can create an empty instance and set its
		/// properties afterwards.
		/// </summary>
		public CM_Period()
		{
			
		}


		/// <summary>
		/// CM_FileID and CM_DayID become FileID and DayID; the other fields keep their names.
		/// </summary>
		public CM_Period(DBData.Primary.Model.CM_Period data)
		{
			ID = data.ID;
			FileID = data.CM_FileID;
			DayID = data.CM_DayID;
			Name = data.Name;
			Number = data.Number;

			// SpecifyKind only changes the Kind label and never shifts the clock time, so a stored
			// 08:00 is still 08:00, now read as UTC.
			CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
			CreatedBy = data.CreatedBy;
			EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
			EditedBy = data.EditedBy;
			// The null check comes first because reading .Value on an empty nullable throws; a
			// null RecycledOn stays null.
			RecycledOn = data.RecycledOn == null ? null : DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc);
			RecycledBy = data.RecycledBy;
		}
	}
}

/*
 * Keeps an ordered list of column sorts for subjects and applies it to a LINQ query of Subject
 * rows or of SubjectLogDataSet rows, which pair a subject with a log entry. Callers add columns
 * with AddSortedColumn, and list order sets priority: the first entry is passed with first set to
 * true and every later one with false. Each column becomes a key expression through a private
 * switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using SelteRia.Data;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.SortingAndFiltering
{
	[DataContract]
    public class SubjectSort
    {		
		/// <summary>
		/// Serialized as part of the contract; the private setter stops the list from being
		/// replaced, but entries can still be added through it.
		/// </summary>
		[DataMember]
		public List<SubjectColumnSort> SortColumns { get; private set; }
		public SubjectSort()
		{
			SortColumns = new List<SubjectColumnSort>();
		}
		public void AddSortedColumn(SubjectColumns col, ColumnSort.Direction direction)
		{
			SortColumns.Add(new SubjectColumnSort(col, direction));
		}
		/// <summary>
		/// An empty SortColumns returns the query unchanged. For Name ascending then Code
		/// descending, Name goes in with first true and Code with first false; any direction other
		/// than Descending takes the OrderOrThenBy branch.
		/// </summary>
		internal IQueryable<Subject> GenerateSortedQuery(IQueryable<Subject> query)
		{
			bool first = true;
			foreach (SubjectColumnSort colsort in this.SortColumns)
			{
				switch (colsort.SortDirection)
				{
					case ColumnSort.Direction.Descending:
						query = query.OrderOrThenByDescending(GetSortQuery(colsort.Column), first);
						break;
					default:
						query = query.OrderOrThenBy(GetSortQuery(colsort.Column), first);
						break;
				}
				first = false;
			}
			return query;
		}
		internal IQueryable<SubjectLogDataSet> GenerateSortedLogQuery(IQueryable<SubjectLogDataSet> query)
		{
			bool first = true;
			foreach (SubjectColumnSort colsort in this.SortColumns)
			{
				switch (colsort.SortDirection)
				{
					case ColumnSort.Direction.Descending:
						switch (colsort.Column)
						{
							// EditedOn is caught here and sorted by the log's ActionDate, so it
							// never reaches GetSortLogQuery.
							case SubjectColumns.EditedOn:
								query = query.OrderOrThenByDescending(p => p.Log.ActionDate, first);
								break;
							default:
								query = query.OrderOrThenByDescending(GetSortLogQuery(colsort.Column), first);
								break;
						}
						break;
					default:
						switch (colsort.Column)
						{
							case SubjectColumns.EditedOn:
								query = query.OrderOrThenBy(p => p.Log.ActionDate, first);
								break;
							default:
								query = query.OrderOrThenBy(GetSortLogQuery(colsort.Column), first);
								break;
						}
						break;
				}
				first = false;
			}
			return query;
		}
		/// <summary>
		/// Keys are typed as object, so numeric columns such as NoOfSubgrids are boxed inside the
		/// expression; Status, EditedOn, EditedBy and any other unlisted column sort by ID.
		/// </summary>
		private static Expression<Func<Subject, object>> GetSortQuery(SubjectColumns col)
		{
			switch (col)
			{
				case SubjectColumns.Code:
					return p => p.Code;
				case SubjectColumns.BOSCode:
					return p => p.BOSCode;
				case SubjectColumns.Name:
					return p => p.Name;
				case SubjectColumns.NoOfSubgrids:
					return p => p.NoOfSubgrids;
				case SubjectColumns.UnitValue:
					return p => p.UnitValue;
				case SubjectColumns.MaxClass:
					return p => p.MaxClassSize;
				case SubjectColumns.SubjectValue:
					return p => p.SubjectValue;
				case SubjectColumns.Gender:
					return p => p.Gender;
				default:
					return p => p.ID;
			}
		}

		/// <summary>
		/// Subject columns read the Subject_ properties of p.Subject, EditedBy reads the log's
		/// ActionUser, and unlisted columns fall back to Subject_ID.
		/// </summary>
		private static Expression<Func<SubjectLogDataSet, object>> GetSortLogQuery(SubjectColumns col)
		{
			switch (col)
			{
				case SubjectColumns.Code:
					return p => p.Subject.Subject_Code;
				case SubjectColumns.BOSCode:
					return p => p.Subject.Subject_BOSCode;
				case SubjectColumns.Name:
					return p => p.Subject.Subject_Name;
				case SubjectColumns.NoOfSubgrids:
					return p => p.Subject.Subject_NoOfSubgrids;
				case SubjectColumns.UnitValue:
					return p => p.Subject.Subject_UnitValue;
				case SubjectColumns.MaxClass:
					return p => p.Subject.Subject_MaxClassSize;
				case SubjectColumns.SubjectValue:
					return p => p.Subject.Subject_SubjectValue;
				case SubjectColumns.Gender:
					return p => p.Subject.Subject_Gender;
				case SubjectColumns.Status:
					return p => p.Subject.Subject_Status;
				case SubjectColumns.EditedBy:
					return p => p.Log.ActionUser;
				default:
					return p => p.Subject.Subject_ID;
			}
		}
	}
}

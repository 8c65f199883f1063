/*
 * A plain List of TypedLogChangeSet<T> that adds no members.
 */
using System.Collections.Generic;

namespace SelteRia.Logging
{	
	public class TypedLogChangeSetCollection<T> : List<TypedLogChangeSet<T>>
	{
        public TypedLogChangeSetCollection() { }
	}
}

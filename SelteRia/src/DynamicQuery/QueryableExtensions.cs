/*
 * Copies each source item into a new TDest by matching public property names, returning an
 * in-memory queryable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SelteRia.DynamicQuery
{
	public static class QueryableExtensions
	{
		public static IQueryable<TDest> ToDTO<TSource, TDest>(this IQueryable<TSource> source)
		{
			List<TDest> destObjs = new List<TDest>();
			List<TSource> sourceObjs = source.ToList();

			Type destType = typeof(TDest);
			

			foreach (var sourceObj in sourceObjs)
			{
				TDest destObj = Activator.CreateInstance<TDest>();
				PropertyInfo[] paramsList = typeof(TSource).GetProperties();
				foreach (var param in paramsList)
				{
					// TDest needs a parameterless constructor and a writable, type-compatible
					// property for every source property name; if one is missing, GetProperty
					// returns null and SetValue throws.
					PropertyInfo destProp = destType.GetProperty(param.Name);
					destProp.SetValue(destObj, param.GetValue(sourceObj, null), null);
				}
				destObjs.Add(destObj);

			}
			return destObjs.AsQueryable();
		}
	}
}

using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

#pragma warning disable CS1591
#pragma warning disable CS1712
#pragma warning disable IDE0060 // Remove unused parameter
#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable IDE0051 // Remove unused private members
#pragma warning disable IDE0044 // Add readonly modifier
#pragma warning disable CA1416 // Validate platform compatibility
#pragma warning disable 1591    // Missing XML comment for publicly visible type or member

namespace SelteRia.DynamicQuery
{
	/// <summary>
	/// Typed instance, allowing to invoke delegates.
	/// </summary>
	public class Condition<T, S> : Condition<T>
	{
		/// <summary>
		/// Passing typeof(S) fixes the constant's type to the declared generic type, so a null
		/// value still gets a typed constant.
		/// </summary>
		internal Condition(string propName, Compare condType, S value) : base(propName, condType, value, typeof(S)) { }
	}

	/// <summary>
	/// Represents a composable condition.
	/// </summary>
	public class Condition<T> : Condition
	{
		/// <summary>
		/// Compiled copy of LambdaExpr used for in-memory matching; LambdaExpr itself is kept for
		/// query providers to translate.
		/// </summary>
		internal Func<T, bool> Del { get; set; }

		internal Expression<Func<T, bool>> LambdaExpr { get; set; }

		public Condition()
		{
		}

		public Condition(string propName, Compare condType, object value, Type valueType)
		{
			// Only the first segment of a dotted name is looked up. If T has no property of that
			// name, MakeMemberAccess throws.
			var parts = propName.Split('.');
			var propInfo = typeof(T).GetProperty(parts[0]);
			var param = GetParamInstance(typeof(T));
			var member = Expression.MakeMemberAccess(param, propInfo);
			var constName = Expression.Constant(value, valueType);
			Expression? mathExp = CombineExpression(member, condType, constName);
			LambdaExpr = Expression.Lambda<Func<T, bool>>(mathExp, param);
			Del = LambdaExpr.Compile();
		}

		#region Public Members
		/// <summary>
		/// Create new rule by combining two expressions
		/// </summary>
		internal static Condition<T> Combine(Condition<T> cond1, Compare condType, Condition<T> cond2)
		{
			var cond = new Condition<T>();
			// The combined body reuses the parameter expressions of both inputs, so the new lambda
			// is only valid when GetParamInstance yields that same parameter for T.
			var mathExp = CombineExpression(cond1.LambdaExpr.Body, condType, cond2.LambdaExpr.Body);
			var param = new[] { GetParamInstance(typeof(T)) };
			cond.LambdaExpr = Expression.Lambda<Func<T, bool>>(mathExp, param);
			// The delegates are combined directly rather than compiling the new lambda again.
			cond.Del = CombineFunc(cond1.Del, condType, cond2.Del);
			return cond;

		}

		/// <summary>
		/// Left fold: with Or, (a, b, c) gives ((a | b) | c). An empty array returns cond1
		/// unchanged.
		/// </summary>
		internal static Condition<T> Combine(Condition<T> cond1, Compare condType, params Condition<T>[] conditions)
		{
			var finalCondition = cond1;
			foreach (var cond in conditions)
			{
				var complexCond = cond;
				finalCondition = Condition.Combine(finalCondition, condType, complexCond);
			}

			return finalCondition;
		}

		/// <summary>
		/// Deduct if rule matches
		/// </summary>
		public bool Matches(T row)
		{
			return Del(row);
		}
		#endregion

		#region Operators Overloading
		/// <summary>
		/// Overrides & operator as logical AND for conditions with same type
		/// </summary>
		public static Condition<T> operator &(Condition<T> c1, Condition<T> c2)
		{
			return Condition.Combine(c1, Compare.And, c2);
		}

		/// <summary>
		/// Overrides | operator as logical OR for conditions with same type
		/// </summary>
		public static Condition<T> operator |(Condition<T> c1, Condition<T> c2)
		{
			return Condition.Combine(c1, Compare.Or, c2);
		}

		/// <summary>
		/// Logical exclusive or of the two conditions.
		/// </summary>
		public static Condition<T> operator ^(Condition<T> c1, Condition<T> c2)
		{
			return Condition.Combine(c1, Compare.Xor, c2);
		}
		#endregion
	}

	/// <summary>
	/// Extentions classes
	/// </summary>
	public static class ExtentionMethods
	{
		/// <summary>
		/// Returns complex predicate based on conditions
		/// </summary>
		public static IQueryable<T> Where<T>(this IQueryable<T> source, Condition<T> condition)
		{
			// Builds a Queryable.Where call around the quoted lambda, so the provider translates
			// the condition instead of running Del.
			var expression = Expression.Call(typeof(Queryable), "Where",
				new Type[] { source.ElementType }, source.Expression, Expression.Quote(condition.LambdaExpr));
			return source.Provider.CreateQuery<T>(expression);
		}

		/// <summary>
		/// Returns complex predicate based on conditions
		/// </summary>
		public static IEnumerable<T> Where<T>(this IEnumerable<T> source, Condition<T> condition)
		{
			// In-memory sequences use the compiled delegate.
			return source.Where(condition.Del);

		}

		/// <summary>
		/// Creates condition based on properties comparision.
		/// </summary>
		public static Condition<T, S> CreateCondition<T, S>(this IEnumerable<T> dataSource,
			string propName, Condition.Compare condType, S value)
		{
			return Condition.Create(dataSource, propName, condType, value);
		}
	}
}

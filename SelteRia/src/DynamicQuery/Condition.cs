/*
 * Builds row conditions either as expression trees or as compiled predicates. A concurrent cache
 * hands out one ParameterExpression per row type, so condition bodies built separately can be
 * joined under a single lambda. CombineExpression turns every Compare kind into an expression
 * node, while CombineFunc only joins predicates that are already built.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SelteRia.DynamicQuery
{
	/// <summary>
	/// Untyped root of the composable conditions: the comparison kinds and the factories that build and join them.
	/// </summary>
	public abstract class Condition
	{
		public enum Compare
		{
			Equal,
			NotEqual,
			GreaterThan,
			GreaterThanOrEqual,
			LessThan,
			LessThanOrEqual,
			And,
			Or,
			Xor
		}

		private static readonly ConcurrentDictionary<Type, ParameterExpression> paramInstances = new ConcurrentDictionary<Type, ParameterExpression>();

		/// <summary>
		/// One parameter per row type, so the bodies of conditions on the same type can be joined.
		/// </summary>
		internal static ParameterExpression GetParamInstance(Type type)
		{
			// Under contention GetOrAdd may run the factory more than once, but only one parameter
			// is stored and every caller receives that same instance.
			return paramInstances.GetOrAdd(type, t => Expression.Parameter(t, "x"));
		}

		internal static Expression CombineExpression(Expression left, Compare condType, Expression right)
		{
			switch (condType)
			{
				case Compare.Equal: return Expression.Equal(left, right);
				case Compare.NotEqual: return Expression.NotEqual(left, right);
				case Compare.GreaterThan: return Expression.GreaterThan(left, right);
				case Compare.GreaterThanOrEqual: return Expression.GreaterThanOrEqual(left, right);
				case Compare.LessThan: return Expression.LessThan(left, right);
				case Compare.LessThanOrEqual: return Expression.LessThanOrEqual(left, right);
				// AndAlso and OrElse short-circuit, so the right side is skipped once the left
				// side decides the result.
				case Compare.And: return Expression.AndAlso(left, right);
				case Compare.Or: return Expression.OrElse(left, right);
				// Xor and any other value outside the cases above land here; with bool operands
				// this gives a logical exclusive or.
				default: return Expression.ExclusiveOr(left, right);
			}
		}

		internal static Func<T, bool> CombineFunc<T>(Func<T, bool> left, Compare condType, Func<T, bool> right)
		{
			switch (condType)
			{
				// Short-circuits, so right is never called for a row that left rejects.
				case Compare.And: return row => left(row) && right(row);
				case Compare.Or: return row => left(row) || right(row);
				// Unlike And and Or, Xor always calls both predicates for each row.
				case Compare.Xor: return row => left(row) ^ right(row);
				// The six comparison kinds cannot join two predicates, so they throw here rather
				// than producing a result.
				default: throw new ArgumentException($"{condType} does not join two conditions", nameof(condType));
			}
		}

		public static Condition<T> Combine<T>(Condition<T> cond1, Compare condType, Condition<T> cond2)
		{
			return Condition<T>.Combine(cond1, condType, cond2);
		}

		public static Condition<T, S> Create<T, S>(IEnumerable<T> dataSource, string propName, Compare condType, S value)
		{
			return new Condition<T, S>(propName, condType, value);
		}
	}
}

/*
 * Parses a text filter such as "[Age] > 5 and [Name] = 'Bob'" into a tree of ILogic nodes and
 * evaluates that tree against an object. The string constructor runs ProcessFilter once from index
 * 0. ProcessFilter walks the characters with a shared ref index, fills a Condition's fields,
 * operator and values, and recurses for bracketed groups and for everything after "and" or "or".
 * LogicPair joins two subtrees, and Evaluate hands the object to the root node.
 */
using AutoMapper;
using System;
using System.Linq;

namespace SelteRia.Configuration
{
	public class Filter
	{
		public string FilterString { get; set; }
		public ILogic Logic { get; set; }

		public Filter()
		{

		}

		public Filter(string filterString)
		{
			FilterString = filterString;
			int index = 0;
			Logic = ProcessFilter(ref index);
		}

		public bool Evaluate(object fieldSource)
		{
			return Logic.Evaluate(fieldSource);
		}

		/// <summary>
		/// A bare token that matches one of these exactly becomes the operator; any other bare
		/// token is a value.
		/// </summary>
		static readonly string[] Operators = { "=", "==", "!=", "<>", ">", ">=", "<", "<=" };

		/// <summary>
		/// Consumes characters from index up to a closing bracket or the end, leaving index past
		/// what it read so a recursive caller resumes there. For example, in "[Age] &gt; 5" the
		/// bracketed text sets LeftField to "Age", "&gt;" becomes the operator and "5" becomes
		/// RightValue.
		/// </summary>
		public ILogic ProcessFilter(ref int index)
		{

			var filter = FilterString;
			var nextString = "";
			var isField = false;
			var isStringVariable = false;
			var isOperator = false;
			char nextStringQuoteChar = ' ';

			ILogic retval = new Condition();

			// Letting index reach the length makes the end of the string a final delimiter that
			// flushes the last token.
			while (index <= filter.Length)
			{
				if (isStringVariable && index < filter.Length)
				{
					if (filter[index] == nextStringQuoteChar)
					{
						isStringVariable = false;
					}
					else
					{
						nextString += filter[index];
					}
				}
				else
				{
					// Spaces and ')' end a token except inside a field, so "[First Name]" keeps
					// its space.
					if ((index == filter.Length || filter[index] == ' ' || filter[index] == ')') && !isField)
					{
						if (nextString.Length > 0)
						{
							if (nextString.Trim().ToLower() == "and" || nextString.Trim().ToLower() == "or")
							{
								// The rest of the string becomes the right side, so "a or b and c"
								// groups as a or (b and c), with no precedence between the two.
								retval = new LogicPair(retval, ProcessFilter(ref index), nextString.Trim());
							}
							else if (retval.GetType() == typeof(Condition))
							{
								if (Operators.Contains(nextString))
								{
									((Condition)retval).Operator = nextString.Trim();
									isOperator = true;
								}
								else
								{
									if (isOperator)
									{
										((Condition)retval).RightValue = nextString.Trim();
									}
									else
									{
										((Condition)retval).LeftValue = nextString.Trim();
									}
								}
							}
							else
							{
								throw new Exception("Badly formed condition string");
							}
							nextString = "";
						}
					}
					else if (filter[index] == ']')
					{
						if (isField && retval.GetType() == typeof(Condition))
						{
							if (isOperator)
							{
								((Condition)retval).RightField = nextString.Trim();
							}
							else
							{
								((Condition)retval).LeftField = nextString.Trim();
							}
							isField = false;
						}
						else
						{
							throw new Exception("Badly formed condition string");
						}
						nextString = "";
					}
					else
					{
						if (filter[index] == '(')
						{
							index++;
							if (retval.Initialised)
							{
								throw new Exception("Badly formed condition string");
							}
							else
							{
								// The bracketed group becomes this call's result so far, and
								// parsing resumes after its closing bracket.
								retval = ProcessFilter(ref index);
								continue;
							}
						}
						else if (filter[index] == '[')
						{
							if (!isField)
							{
								isField = true;
							}
							else
							{
								throw new Exception("Badly formed condition string");
							}
						}
						else if (filter[index] == '\'' || filter[index] == '"')
						{
							nextStringQuoteChar = filter[index];
							isStringVariable = true;
						}
						else
						{
							nextString += filter[index];
						}
					}
				}
				// A ')' closes this nested call, and stepping past it keeps the caller from
				// reading it again.
				if (index < filter.Length && filter[index] == ')' && !isStringVariable && !isField)
				{
					index++;
					break;
				}
				// At the last character after an operator, the pending text is stored as the right
				// value.
				if (index == filter.Length - 1 && isOperator)
				{
					((Condition)retval).RightValue = nextString.Trim();
				}
				index++;
			}

			return retval;
		}
	}

	public class LogicPair : ILogic
	{
		public ILogic Left { get; set; }
		public ILogic Right { get; set; }
		public string Logic { get; set; }
		public bool Initialised { get; set; }

		public LogicPair()
		{
			Initialised = false;
		}

		public LogicPair(ILogic left, ILogic right, string logic)
		{
			Left = left;
			Right = right;
			Logic = logic;
			Initialised = true;
		}

		/// <summary>
		/// &amp;&amp; and || short-circuit, so Right is skipped when Left already decides the
		/// result, and the connective is matched without regard to case.
		/// </summary>
		public bool Evaluate(object fieldSource)
		{
			switch (Logic.ToLower())
			{
				case "and":
					return (Left.Evaluate(fieldSource) && Right.Evaluate(fieldSource));
				case "or":
					return (Left.Evaluate(fieldSource) || Right.Evaluate(fieldSource));
			}
			throw new Exception(string.Format("Unrecognised logic string {0}", Logic));
		}
	}

}

/*
 * Declares three empty marker attributes that carry no data; AttributeUsage limits each one to
 * methods, to parameters or, for ServerOnly, to both.
 */
using System;

namespace ZenvaFen.WebAPIExtensions
{
	[AttributeUsage(AttributeTargets.Method)]
	public class DirectAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Parameter)]
	public class FromBodyAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public class ServerOnlyAttribute : Attribute
	{
	}

}

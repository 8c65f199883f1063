/*
 * Uses the ASP.NET Core Identity user exactly as is and adds no fields of its own.
 */
using Microsoft.AspNetCore.Identity;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ZenvaFen.Security.ApplicationAuthentication
{
    public class CALLANIXUserAccount : IdentityUser
	{
	}
}

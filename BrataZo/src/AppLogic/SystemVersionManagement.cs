/*
 * Fetches the authenticated system, then returns the version test's action result for its version
 * and its application path, the path first processed with the current HTTP context.
 */
using ZenvaFen.Session;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using BrataZo.Client;
using ZenvaFen.Security;
using Security = ZenvaFen.Security.Security;

namespace BrataZo.AppLogic
{
	public class SystemVersionManagement
	{
		public async static Task<IActionResult> CheckPreferedAppVersion(HttpContext context)
		{
			var system = await Client.Authentication.GetAuthenticatedSystem();

			// The version test's result goes straight back to the caller, with no further
			// handling.
			return ZenvaFen.Session.Authentication.TestAppVersion(
				system.Version,
				Security.ProcessPathDomain(
					system.ApplicationPath,
					context
				)
			);
		}
	}
}

/*
 * Looks up the integrations registered for a school and uses the first one that applies to obtain
 * teachers. ENWISEN returns a fetched list, while IC only starts a background process.
 */
namespace SelteRia.Business;

using AutoMapper.Execution;
using AutoMapper.Internal;
using Fido2NetLib.Objects;
using HtmlAgilityPack;
using ITfoxtec.Identity.Saml2;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Query;
using Newtonsoft.Json;
using Org.BouncyCastle.Security;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;
using ZenvaFen.Security;
using ZenvaFen.Security.Errors;
using static SelteRia.Logging.Log;
using Teacher = SelteRia.Model.Teacher;

public partial class TeacherData
{
	/// <summary>
	/// This is a utility function that can bring in teachers from any registered integrations
	/// </summary>
	public static async Task<IEnumerable<Teacher>> GetTeachersFromIntegration(int schoolId, int requestorId)
	{
		// ENWISEN is checked first, so when it is registered its list is returned and IC is never
		// looked at.
		if((await IntegrationSchool.GetAllForSchoolAsync(schoolId)).TryGetValue(ESubscriptionIntegration.ENWISEN, out var info))
			return await Integrations.ENWISEN.GetTeacherList(schoolId, requestorId);

		else if ((await IntegrationSchool.GetAllForSchoolAsync(schoolId)).TryGetValue(ESubscriptionIntegration.IC, out var data))
			new IC(data as IC.Info).StartAsyncProcess();

		// The IC path calls StartAsyncProcess on a new IC built from the stored info and does not
		// wait for any teachers. That path, and a school with neither integration, both fall
		// through to an empty sequence.
		return [];
	}

}

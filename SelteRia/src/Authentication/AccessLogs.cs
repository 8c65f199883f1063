/*
 * Reads access-log entries for the users linked to a school, with a matching count so callers can
 * page through them. Both methods first ask AuthenticationData whether the requestor is an admin.
 * If so, the user filter is bypassed and every log in the auth database is counted or listed. List
 * takes a one-based page number and pairs each log with its user's name and its application
 * record.
 */
using System;
using System.Threading.Tasks;
using SelteRia.Business;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.Model;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using AccessLog = SelteRia.Model.AccessLog;

namespace SelteRia.Authentication
{
	public class AccessLogs
	{
		public static async Task<int> Count(int schoolId, int requestorId)
		{
			int result = 0;

			bool admin = await AuthenticationData.CheckHasAdmin(requestorId);

			using (AuthContext ctx = await AuthContext.GetContext())
			{
				var userIds = await ctx.Users.Include(a => a.Schools).Where(a => a.Schools.Any(b => b.SchoolID == schoolId)).Select(a => a.UserID).ToArrayAsync();
				// The admin flag is OR-ed into the predicate, so for admins the school's user IDs
				// play no part in the count.
				result = await ctx.AccessLogs.Where(a => userIds.Contains(a.UserID) || admin).CountAsync();
			}

			return result;
		}

		public static async Task<IEnumerable<AccessLog>> List(int schoolId, int page, int pageSize, int requestorId)
		{
			List<AccessLog> results = new List<AccessLog>();

			bool admin = await AuthenticationData.CheckHasAdmin(requestorId);

			using (AuthContext ctx = await AuthContext.GetContext())
			{
				var users = await ctx.Users.Include(a => a.Schools).Where(a => a.Schools.Any(b => b.SchoolID == schoolId)).ToArrayAsync();

				var userIds = users.Select(a => a.UserID).ToArray();

                // Page is one-based: page 3 with pageSize 20 skips 40 rows and takes the next 20.
                var logs = await ctx.AccessLogs.Include(a => a.User).Where(a => userIds.Contains(a.UserID) || admin)
					.Skip((page - 1) * pageSize)
					.Take(pageSize)
					.ToArrayAsync();

                var clients = await ctx.Applications.ToArrayAsync();

                // The name comes from the log's own user, so admins also see the names of users
                // outside this school; an unknown application shows as "Unknown".
                foreach (var log in logs)
				{
					//join details
					results.Add(new AccessLog(log, new Model.User { Username = log.User.Username }, clients.FirstOrDefault(a => a.ApplicationID == log.ApplicationID)));
                }
			}

			return results;
		}
	}
}

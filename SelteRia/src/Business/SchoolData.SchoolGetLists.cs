/*
 * Lists the schools a requestor may see. SchoolGetList pages through the primary database, and
 * SchoolGetUserList returns everything from the authentication store. Both methods first ask
 * AuthenticationData whether the requestor has admin or support rights. Admins see every school,
 * support users see schools that allow support access, and everyone else sees the schools they are
 * linked to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.Model;

namespace SelteRia.Business
{
    public partial class SchoolData
    {
        /// <summary>
        /// Returns one page of schools ordered by ID. pageIndex is zero-based, so pageIndex 2 with
        /// pageSize 10 skips 20 schools and takes up to 10.
        /// </summary>
        public static async Task<IEnumerable<TDS_School>> SchoolGetList(int requestorId, int pageIndex = 0, int pageSize = 10)
        {
            List<TDS_School> schools = new List<TDS_School>();
            using (var tds = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                bool isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                bool hasSupport = await AuthenticationData.CheckHasSupport(requestorId);
                // With this empty array, a non-admin who matches nothing gets an empty page.
                int[] schoolIDs = new int[0];
                // Support rights count only when the requestor is not also an admin. The NVP name
                // and value are lower-cased before comparing, so "AllowSupportAccess" with "True"
                // matches.
                if (hasSupport && !isAdmin)
                {
                    schoolIDs = tds.Schools.Join(tds.NVPs, r => r.ID, v => v.SchoolID, (r, v) => new { r, v }).Where(h => h.v.Name.ToLower().Equals("allowsupportaccess") && h.v.Value.ToLower().Equals("true")).Select(h => h.r.ID).ToArray();
                }
                else if(!isAdmin)
                {
                    // Otherwise, the requestor's person is linked to schools through SchoolPeople,
                    // and links that have a RecycledOn value are skipped.
                    schoolIDs = tds.SchoolPeople.Join(tds.Users, r => r.PersonID, s=> s.PersonID, (r,s) => new { r, s })
                        .Where(h => !h.r.RecycledOn.HasValue && h.s.UserID.Equals(requestorId)).Select(h => h.r.SchoolID).ToArray();
                }

                // isAdmin is captured as a constant, so for an admin every school passes the
                // filter and schoolIDs is not consulted.
                schools.AddRange(tds.Schools
                    .Where(a => isAdmin || schoolIDs.Contains(a.ID))
                    .OrderBy(a => a.ID)
                    .Skip(pageIndex * pageSize)
                    .Take(pageSize)
                    .Select(TDS_School.WithoutImageLoadModel));
                return schools;
            }
        }

        /// <summary>
        /// Reads the authentication store and returns every match, with no paging. Status is always
        /// true and DisplayName copies Name.
        /// </summary>
        public static async Task<IEnumerable<TDS_UserSchool>> SchoolGetUserList(int requestorId)
        {
            TextInfo myTI = CultureInfo.CurrentCulture.TextInfo;
            bool isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
            bool hasSupport = await AuthenticationData.CheckHasSupport(requestorId);
            using (var auth = await AuthContext.GetContext())
            {
                if (isAdmin)
                {
                    return await auth.Schools.Select(a => new TDS_UserSchool()
                    {
                        ID = (int)a.SchoolID,
                        Key = a.SchoolKey,
                        Name = a.Name,
                        DisplayName = a.Name,
                        AuthenticationDomain = a.Domain,
                        Timezone = a.Timezone,
                        Status = true,
                        Address = new TDS_UserSchoolAddress()
                        {
                            City = a.AddressCity,
                            State = a.AddressState,
                            Country = a.AddressCountry
                        }
                    }).ToArrayAsync();
                }
                else if(hasSupport)
                {
                    // Support users get the schools whose SupportAccess flag is set.
                    // SettingsData.AddSetting and RemoveSetting update that flag when the
                    // AllowSupportAccess setting changes.
                    return await auth.Schools.Where(a=>a.SupportAccess).Select(a => new TDS_UserSchool()
                    {
                        ID = (int)a.SchoolID,
                        Key = a.SchoolKey,
                        Name = a.Name,
                        DisplayName = a.Name,
                        AuthenticationDomain = a.Domain,
                        Timezone = a.Timezone,
                        Status = true,
                        Address = new TDS_UserSchoolAddress()
                        {
                            City = a.AddressCity,
                            State = a.AddressState,
                            Country = a.AddressCountry
                        }
                    }).ToArrayAsync();
                }

                // Any other requestor gets only the schools that have a user entry whose UserID
                // equals requestorId.
                return await auth.Schools.Where(a => a.Users.Any(a => a.UserID == requestorId)).Select(a => new TDS_UserSchool()
                {
                    ID = (int)a.SchoolID,
                    Key = a.SchoolKey,
                    Name = a.Name,
                    DisplayName = a.Name,
                    AuthenticationDomain = a.Domain,
                    Timezone = a.Timezone,
                    Status = true,
                    Address = new TDS_UserSchoolAddress()
                    {
                        City = a.AddressCity,
                        State = a.AddressState,
                        Country = a.AddressCountry
                    }
                }).ToArrayAsync();
            }
        }

        /// <summary>
        /// Passes the same arguments straight to GetSchoolNumberList.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_Number>> SchoolGetNumberList(int schoolId, bool notRecycled, int requestorId)
        {
            return await GetSchoolNumberList(schoolId, notRecycled, requestorId);
        }

    }
}

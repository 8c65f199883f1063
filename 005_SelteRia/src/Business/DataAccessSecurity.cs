using TDS_Common.Dtos.Assembler;
using TDS_Common.Dtos.Audit;
using TDS_Common.Dtos.Person;
using TDS_Common.Dtos.School;
using TDS_Common.Dtos.Log;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Authentication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelteRia.Business.CentralAPI;
using SelteRia.DBData.Authentication.Model;
using TDS_Common.Dtos.Person.Request;
using TDS_Common.Dtos.User;
using TDSQLibrary.Data;
using TDSQLibrary.Data.DataFilter;
using DORTATEC.SharedKernel.Extensions;
using TDS_Common.Dtos.BackgroundService;
using TDSFeatureManagement;

namespace SelteRia.Business
{
    public class DataAccessSecurity
    {
        private static string ArrayToString(IEnumerable<int> ids)
        {
            string separator = String.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (int id in ids)
            {
                sb.Append(separator);
                sb.Append(id);

                separator = ",";
            }

            return sb.ToString();
        }

        private static string ArrayToString(IEnumerable<Guid> ids)
        {
            string separator = String.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (Guid id in ids)
            {
                sb.Append(separator);
                sb.Append(id);

                separator = ",";
            }

            return sb.ToString();
        }

        private static string ArrayToString(IEnumerable<long> ids)
        {
            string separator = String.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (long id in ids)
            {
                sb.Append(separator);
                sb.Append(id);

                separator = ",";
            }

            return sb.ToString();
        }

        private static string ArrayToString(string[] ids)
        {
            string separator = String.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (string id in ids)
            {
                sb.Append(separator);
                sb.Append(id);

                separator = ",";
            }

            return sb.ToString();
        }

        public static async Task CheckSchoolAccess(long schoolId, int requestorId)
        {
            if (!await SelteRia.Business.AuthenticationData.CheckHasAdmin(requestorId) 
                && !await SelteRia.Business.AuthenticationData.CheckHasSupport(requestorId))
            {
                using (AuthContext ctx = await AuthContext.GetContext())
                {
                    if (!await ctx.Users.Include(a => a.Schools).AnyAsync(a => a.UserID == requestorId && a.Schools.Any(b=>b.SchoolID == schoolId)))
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the school {0}", schoolId));
                }
            }
        }

        public static async Task CheckCampusAccess(int itemId, int requestorId)
        {
            await CheckCampusAccess(new List<int> { itemId }, requestorId);
        }
        public static async Task CheckCampusAccess(IEnumerable<int> ids, int requestorId)
        {
            StringBuilder sql = new StringBuilder(); 
            sql.Append("CheckCampusAccess (");
            sql.Append(ArrayToString(ids));
            sql.Append(") for UserId: ");
            sql.Append(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                var campuses = await SelteRia.Business.BaseData.CampusData.GetCampuses(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);
 
                if (campuses != null)
                {
                    //contains check failure
                    if (campuses.Count != ids.Distinct().Count())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
                else
                {
                    //none of the requested records is accessible
                    if (ids.Any())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
            }
        }

        public static async Task CheckYearLevelAccess(int itemId, int requestorId)
        {
            await CheckYearLevelAccess(new List<int> { itemId }, requestorId);
        }
        public static async Task CheckYearLevelAccess(IEnumerable<int> ids, int requestorId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("CheckYearLevelAccess (");
            sql.Append(ArrayToString(ids));
            sql.Append(") for UserId: ");
            sql.Append(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                var years = await SelteRia.Business.BaseData.YearLevelData.GetYearLevels(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                if (years != null)
                {
                    //contains check failure
                    if (years.Count != ids.Distinct().Count())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
                //none of the requested records is accessible
                else
                {
                    if (ids.Any())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
            }
        }

        public static async Task CheckTermDatesAccess(int itemId, int requestorId)
        {
            await CheckTermDatesAccess(new List<int> { itemId }, requestorId);
        }
        public static async Task CheckTermDatesAccess(IEnumerable<int> ids, int requestorId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("CheckTermDatesAccess (");
            sql.Append(ArrayToString(ids));
            sql.Append(") for UserId: ");
            sql.Append(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                var dates = await SelteRia.Business.BaseData.TermDateData.GetTermDates(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                if (dates != null)
                {
                    //check that all the requested Ids are there
                    if (dates.Count != ids.Distinct().Count())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
                else
                {
                    //none of the requested records is accessible
                    if (ids.Any())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
            }
        }

        public static async Task CheckSAMLIdentityProviderAccess(int samlIndentityProviderId, int requestorId)
        {
            await CheckSAMLIdentityProviderAccess(new List<int> { samlIndentityProviderId }, requestorId);
        }
        public static async Task CheckSAMLIdentityProviderAccess(IEnumerable<int> ids, int requestorId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("CheckSAMLIdentityProviderAccess (");
            sql.Append(ArrayToString(ids));
            sql.Append(") for UserId: ");
            sql.Append(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                var samls = await SelteRia.Business.BaseData.SAMLIdentityProviderData.GetSAMLIdentityProviders(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                if (samls != null)
                {
                    //check that all the requested Ids are there 
                    if (samls.Count != ids.Distinct().Count())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
                else
                {
                    //none of the requested records is accessible
                    if (ids.Any())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
            }
        }


        public static async Task CheckSchedulerSchoolAccess(int schoolId, int requestorId)
        {
            if (!await SelteRia.Business.AuthenticationData.CheckHasAdmin(requestorId)) //bypass check if admin section 
                await CheckSchoolAccess(schoolId, requestorId);
        }

        public static async Task CheckSchoolAccess(string schoolKey, int requestorId)
        {
            if (!await SelteRia.Business.AuthenticationData.CheckHasAdmin(requestorId) 
                && !await SelteRia.Business.AuthenticationData.CheckHasSupport(requestorId))
            {
                using (AuthContext ctx = await AuthContext.GetContext())
                {
                    if (!await ctx.Users.Include(a => a.Schools).AnyAsync(a => a.UserID == requestorId && a.Schools.Any(b=>b.SchoolKey == schoolKey)))
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the school {0}", schoolKey));
                }
            }
        }

        public static async Task CheckSchoolAccess(IEnumerable<int> ids, int requestorId)
        {
            if (!await SelteRia.Business.AuthenticationData.CheckHasAdmin(requestorId)
                && !await SelteRia.Business.AuthenticationData.CheckHasSupport(requestorId))
            {
                using (AuthContext ctx = await AuthContext.GetContext())
                {
                    var countOfRequestedIDs = ctx.Users.Include(a => a.Schools)
                        .Where(a => a.UserID == requestorId)
                        .SelectMany(a => a.Schools)
                        .Count(b => ids.Contains(b.SchoolID));

                    if (countOfRequestedIDs != ids.Distinct().Count())
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the school {0}", ids.FirstOrDefault()));
                }
            }
        }

        public static async Task CheckClientSystemAccess(int clientSystemId, int requestorId)
        {
            await CheckClientSystemAccess(new List<int> { clientSystemId }, requestorId);
        }

        public static async Task CheckClientSystemAccess(IEnumerable<int> ids, int requestorId)
        {
            if (!await SelteRia.Business.AuthenticationData.CheckHasAdmin(requestorId)
                && !await SelteRia.Business.AuthenticationData.CheckHasSupport(requestorId))
            {
                using (Business.AuthContext ctx = await Business.AuthContext.GetContext())
                {
                    if (!await ctx.ClientSystems.AnyAsync(
                            a => ids.Contains(a.ClientSystemID)
                             && a.TenantKey == ctx.TenantContext.TenantKey
                           )
                    ) throw new UnauthorizedAccessException(string.Format("You do not have access to the client system {0}"
                                            , ids.FirstOrDefault()));
                }
            }
        }

        public static async Task CheckSIFApplicationAccess(int id, int requestorId)
        {
            await CheckSIFApplicationAccess(new List<int> { id }, requestorId);
        }
        public static async Task CheckSIFApplicationAccess(IEnumerable<int> ids, int requestorId)
        {
            using (Business.AuthContext ctx = await Business.AuthContext.GetContext())
            {

                if (!await ctx.SIFApplications.AnyAsync(
                        a => ids.Contains(a.SIFApplicationID)
                         && a.TenantKey == ctx.TenantContext.TenantKey))
                    throw new UnauthorizedAccessException(
                        string.Format("ApplicationSession not associated with the current user tenant."));

                StringBuilder sql = new StringBuilder();
                sql.Append("CheckSIFApplicationAccess (");
                sql.Append(ArrayToString(ids));
                sql.Append(") for UserId: ");
                sql.Append(requestorId);

                using (DataAccess data = await DataAccess.GetDataAccess())
                {
                    var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                    var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                    var sifs = await SelteRia.Business.SIFData.SIFApplicationData.GetSIFApplications(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                    if (sifs != null)
                    {
                        //contains check failure
                        if (sifs.Count != ids.Distinct().Count())
                            throw new UnauthorizedAccessException(sql.ToString());
                    }
                    //none of the requested records is accessible
                    else
                    {
                        if (ids.Any())
                            throw new UnauthorizedAccessException(sql.ToString());
                    }
                }
            }
        }

        public static async Task CheckSIFConsumptionAccess(int id, int requestorId)
        {
            await CheckSIFConsumptionAccess(new List<int> { id }, requestorId);
        }
        public static async Task CheckSIFConsumptionAccess(IEnumerable<int> ids, int requestorId)
        {
            using (Business.AuthContext ctx = await Business.AuthContext.GetContext())
            {

                if (!await ctx.SIFConsumptions.AnyAsync(
                        a => ids.Contains(a.SIFConsumptionID)
                         && a.TenantKey == ctx.TenantContext.TenantKey))
                    throw new UnauthorizedAccessException(
                        string.Format("SIF Consumption not associated with the current user tenant."));

                StringBuilder sql = new StringBuilder();
                sql.Append("CheckSIFConsumptionAccess (");
                sql.Append(ArrayToString(ids));
                sql.Append(") for UserId: ");
                sql.Append(requestorId);

                using (DataAccess data = await DataAccess.GetDataAccess())
                {
                    var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                    var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                    var assessments = await SelteRia.Business.SIFData.SIFConsumptionData.GetSIFConsumptions(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                    if (assessments != null)
                    {
                        //contains check failure
                        if (assessments.Count != ids.Distinct().Count())
                            throw new UnauthorizedAccessException(sql.ToString());
                    }
                    else
                    {
                        //none of the requested records is accessible
                        if (ids.Any())
                            throw new UnauthorizedAccessException(sql.ToString());
                    }
                }
            }
        }

        public static async Task CheckSIFApplicationSessionAccess(long id, int requestorId)
        {
            await CheckSIFApplicationSessionAccess(new List<long> { id }, requestorId);
        }
        public static async Task CheckSIFApplicationSessionAccess(IEnumerable<long> ids, int requestorId)
        {
            using (Business.AuthContext ctx = await Business.AuthContext.GetContext())
            {

                if (!await ctx.SIFApplicationSessions.AnyAsync(
                        a => ids.Contains(a.SIFApplicationSessionID)
                         && a.TenantKey == ctx.TenantContext.TenantKey))
                    throw new UnauthorizedAccessException(
                        string.Format("ApplicationSession not associated with the current user tenant."));

                StringBuilder sql = new StringBuilder();
                sql.Append("CheckSIFApplicationSessionAccess (");
                sql.Append(ArrayToString(ids));
                sql.Append(") for UserId: ");
                sql.Append(requestorId);

                using (DataAccess data = await DataAccess.GetDataAccess())
                {
                    var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                    var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                    var sessions = await SelteRia.Business.SIFData.ApplicationSessionData.GetSIFApplicationSessions(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                    if (sessions != null)
                    {
                        //contains check failure
                        if (sessions.Count != ids.Distinct().Count())
                            throw new UnauthorizedAccessException(sql.ToString());
                    }
                    else
                    {
                        //none of the requested records is accessible
                        if (ids.Any())
                            throw new UnauthorizedAccessException(sql.ToString());
                    }
                }
            }
        }

        public static async Task CheckLissConsumptionAccess(int id, int requestorId)
        {
            await CheckLissConsumptionAccess(new List<int> { id }, requestorId);
        }
        public static async Task CheckLissConsumptionAccess(IEnumerable<int> ids, int requestorId)
        {
            using (Business.AuthContext ctx = await Business.AuthContext.GetContext())
            {

                if (!await ctx.LissConsumptions.AnyAsync(
                        a => ids.Contains(a.LissConsumptionID)
                         && a.TenantKey == ctx.TenantContext.TenantKey))
                    throw new UnauthorizedAccessException(
                        string.Format("LissConsumption not associated with the current user tenant."));

                StringBuilder sql = new StringBuilder();
                sql.Append("CheckLissConsumptionAccess (");
                sql.Append(ArrayToString(ids));
                sql.Append(") for UserId: ");
                sql.Append(requestorId);

                using (DataAccess data = await DataAccess.GetDataAccess())
                {
                    var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                    var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                    var assessments = await SelteRia.Business.LissData.LissConsumptionData.GetLissConsumptions(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                    if (assessments != null)
                    {
                        //contains check failure
                        if (assessments.Count != ids.Distinct().Count())
                            throw new UnauthorizedAccessException(sql.ToString());
                    }
                    else
                    {
                        //none of the requested records is accessible
                        if (ids.Any())
                            throw new UnauthorizedAccessException(sql.ToString());
                    }
                }
            }
        }

        public static async Task CheckFileLockAccess(int fileLockId, Guid? authenticationToken, int requestorId)
        {
            await CheckFileLockAccess(new List<int> { fileLockId }, authenticationToken, requestorId);
        }

        public static async Task CheckFileLockAccess(IEnumerable<int> ids, Guid? authenticationToken, int requestorId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("CheckFileLockAccess (");
            sql.Append(ArrayToString(ids));
            sql.Append(") for UserId: ");
            sql.Append(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId, authenticationToken);

                var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                var entities = await SelteRia.Business.FileLockData.GetFileLocks(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                if (entities != null)
                {
                    //contains check failure
                    if (entities.Count != ids.Distinct().Count())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
                else
                {
                    //none of the requested records is accessible
                    if (ids.Any())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
            }
        }

        public static async Task CheckPersonAccess(int personId, int requestorId)
        {
            await CheckPersonAccess(new List<int> { personId }, requestorId);
        }

        public static async Task CheckPersonAccess(IEnumerable<int> ids, int requestorId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("CheckPersonAccess (");
            sql.Append(ArrayToString(ids));
            sql.Append(") for UserId: ");
            sql.Append(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.Distinct().ToList() };
                var persons = await SelteRia.Business.PersonData.GetPersons(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                if (persons != null)
                {
                    //contains check failure
                    if (persons.Count != ids.Distinct().Count())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
                else
                {
                    //none of the requested records is accessible
                    if (ids.Any())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
            }
        }

        public static async Task CheckContactAccess(int contactId, int requestorId)
        {
            await CheckContactAccess(new List<int> { contactId }, requestorId);
        }

        public static async Task CheckContactAccess(IEnumerable<int> ids, int requestorId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("CheckContactAccess (");
            sql.Append(ArrayToString(ids));
            sql.Append(") for UserId: ");
            sql.Append(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.Distinct().ToList() };
                var persons = await SelteRia.Business.PersonData.GetPersons(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                if (persons != null)
                {
                    //contains check failure
                    if (persons.Count != ids.Distinct().Count())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
                else
                {
                    //none of the requested records is accessible
                    if (ids.Any())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
            }
        }

        public static async Task CheckResourceAccess(int resourceId, int requestorId)
        {
            await CheckResourceAccess(new List<int> { resourceId }, requestorId);
        }

        public static async Task CheckResourceAccess(IEnumerable<int> ids, int requestorId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("CheckResourceAccess (");
            sql.Append(ArrayToString(ids));
            sql.Append(") for UserId: ");
            sql.Append(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.Distinct().ToList() };
                var resources = await SelteRia.Business.ResourceData.GetResources(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                if (resources != null)
                {
                    //contains check failure
                    if (resources.Count != ids.Distinct().Count())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
                else
                {
                    //none of the requested records is accessible
                    if (ids.Any())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
            }
        }

        public static async Task CheckMultiSiteAdminAccess(int userId)
        {
            if (!await SelteRia.Business.AuthenticationData.CheckMultiSiteAdmin(userId))
                throw new UnauthorizedAccessException("You must have multi-site admin access in order to share users between schools.");

        }

        public static async Task CheckUserAccess(long userId, int requestorId)
        {
            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                List<long> ids = new List<long> { userId };
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);
                var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                var authenticationUsers = await SelteRia.Business.AuthenticationData.GetUsers(data: data, queryParameters: query, contextFilters: filters);

                if (authenticationUsers == null)
                {
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access User with Id: {userId}");
                }
            }
        }

        public static async Task CheckUserAccess(IEnumerable<long> ids, int requestorId)
        {
            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);
                var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                var authenticationUsers = await SelteRia.Business.AuthenticationData.GetUsers(data: data, queryParameters: query, contextFilters: filters);

                if ((authenticationUsers == null)
                    || (authenticationUsers.Count != ids.Distinct().Count())
                   )
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access Users: {ArrayToString(ids)}");
            }
        }


        public static async Task CheckUserSetAccess(Guid userId, int requestorId)
        {
            await CheckUserSetAccess(new List<Guid> { userId }, requestorId);
        }

        public static async Task CheckUserSetAccess(IEnumerable<Guid> ids, int requestorId)
        {
            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                var userSet = await SelteRia.Business.AuthenticationData.GetUserSets(
                   data: data,
                   queryParameters: query,
                   contextFilters: filters,
                   autoCommunicate: false);

                if ((userSet == null)
                    || (userSet.Count != ids.Distinct().Count())
                   )
                    throw new UnauthorizedAccessException(
                        string.Format("UserID: {0} is not authorized to access UserSet{1}: {2}",
                            requestorId,
                            ids.Count() > 1 ? "s" : "",
                            ArrayToString(ids)
                        )
                );
            }
        }

        public static async Task CheckUserAccess(string userCode, int requestorId)
        {
            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);
                var query = new QueryParameters { UserCode = userCode };
                var authenticationUsers = await SelteRia.Business.AuthenticationData.GetUsers(data: data, queryParameters: query, contextFilters: filters);

                if (authenticationUsers == null)
                {
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access User with userCode: {userCode}");
                }
            }
        }

        public static async Task CheckPersonAddressAccess(int addressId, int requestorId)
        {
            var queryParams = new QueryParameters() { By = QueryBy.Like, AdvancedFilter = new[] { new string[] { ".".Join(nameof(AddressDto.AddressID), "equals", addressId.ToString(), "integer") } } };
            var filters = QueryFilterContainer.GetQueryFilterContainer(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var addresses = await SelteRia.Business.PersonAddressData.GetPersonAddresses(data: data, queryParameters: queryParams, contextFilters: filters);
                if (addresses.None())
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access Address with addressId: {addressId}");
            }
        }

        public static async Task CheckSchoolAddressAccess(int addressId, int requestorId)
        {
            var queryParams = new QueryParameters() { By = QueryBy.Like, AdvancedFilter = new[] { new string[] { ".".Join(nameof(AddressDto.AddressID), "equals", addressId.ToString(), "integer") } } };
            var filters = QueryFilterContainer.GetQueryFilterContainer(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var addresses = await SelteRia.Business.SchoolAddressData.GetSchoolAddresses(data: data, queryParameters: queryParams, contextFilters: filters);
                if (addresses.None())
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access Address with addressId: {addressId}");
            }
        }

        public static async Task CheckPersonNumberAccess(int numberId, int requestorId)
        {
            var queryParams = new QueryParameters() { By = QueryBy.Like, AdvancedFilter = new[] { new string[] { ".".Join(nameof(NumberDto.NumberID), "equals", numberId.ToString(), "integer") } } };
            var filters = QueryFilterContainer.GetQueryFilterContainer(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var phonenumbers = await SelteRia.Business.PersonNumberData.GetPersonNumbers(data: data, queryParameters: queryParams, contextFilters: filters);
                if (phonenumbers.None())
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access Phone with phoneId: {numberId}");
            }
        }

        public static async Task CheckSchoolNumberAccess(int numberId, int requestorId)
        {
            var queryParams = new QueryParameters() { By = QueryBy.Like, AdvancedFilter = new[] { new string[] { ".".Join(nameof(NumberDto.NumberID), "equals", numberId.ToString(), "integer") } } };
            var filters = QueryFilterContainer.GetQueryFilterContainer(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var phonenumbers = await SelteRia.Business.SchoolNumberData.GetSchoolNumbers(data: data, queryParameters: queryParams, contextFilters: filters);
                if (phonenumbers.None())
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access Phone with phoneId: {numberId}");
            }
        }

        public static async Task CheckPersonEmailAccess(int emailId, int requestorId)
        {
            var queryParams = new QueryParameters() { By = QueryBy.Like, AdvancedFilter = new[] { new string[] { ".".Join(nameof(EmailDto.EmailID), "equals", emailId.ToString(), "integer") } } };
            var filters = QueryFilterContainer.GetQueryFilterContainer(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var emails = await SelteRia.Business.PersonEmailData.GetPersonEmails(data: data, queryParameters: queryParams, contextFilters: filters);
                if (emails.None())
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access Email with emailId: {emailId}");
            }
        }

        public static async Task CheckSchoolEmailAccess(int emailId, int requestorId)
        {
            var queryParams = new QueryParameters() { By = QueryBy.Like, AdvancedFilter = new[] { new string[] { ".".Join(nameof(EmailDto.EmailID), "equals", emailId.ToString(), "integer") } } };
            var filters = QueryFilterContainer.GetQueryFilterContainer(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var emails = await SelteRia.Business.SchoolEmailData.GetSchoolEmails(data: data, queryParameters: queryParams, contextFilters: filters);
                if (emails.None())
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access Email with emailId: {emailId}");
            }
        }

        public static async Task CheckFolderAccess(int folderId, int requestorId)
        {
            await CheckFolderAccess(new List<int> { folderId }, requestorId);
        }
        public static async Task CheckFolderAccess(IEnumerable<int> ids, int requestorId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("CheckFolderAccess (");
            sql.Append(ArrayToString(ids));
            sql.Append(") for UserId: ");
            sql.Append(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                var files = await SelteRia.Business.FolderData.GetFolders(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                if (files != null)
                {
                    //contains check failure
                    if (files.Count != ids.Distinct().Count())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
                else
                {
                    //none of the requested records is accessible
                    if (ids.Any())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
            }
        }

        public static async Task CheckArchiveGroupAccess(int archiveGroupId, int requestorId)
        {
            await CheckArchiveGroupAccess(new List<int> { archiveGroupId }, requestorId);
        }
        public static async Task CheckArchiveGroupAccess(IEnumerable<int> ids, int requestorId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("CheckArchiveGroupAccess (");
            sql.Append(ArrayToString(ids));
            sql.Append(") for UserId: ");
            sql.Append(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                var archiveGroups = await SelteRia.Business.ArchiveGroupData.GetArchiveGroups(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                if (archiveGroups != null)
                {
                    //contains check failure
                    if (archiveGroups.Count != ids.Distinct().Count())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
                else
                {
                    //none of the requested records is accessible
                    if (ids.Any())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
            }
        }

        public static async Task CheckStudentAccess(int studentId, int requestorId)
        {
            await CheckStudentAccess(new List<int> { studentId }, requestorId);
        }
        public static async Task CheckStudentAccess(IEnumerable<int> ids, int requestorId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("CheckStudentAccess (");
            sql.Append(ArrayToString(ids));
            sql.Append(") for UserId: ");
            sql.Append(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                var students = await SelteRia.Business.StudentData.GetStudents(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                if (students != null)
                {
                    //contains check failure
                    if (students.Count != ids.Distinct().Count())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
                else
                {
                    //none of the requested records is accessible
                    if (ids.Any())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
            }
        }

        public static async Task CheckStudentAccess(string studentCode, int requestorId)
        {
            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);
                var query = new QueryParameters { StudentID = studentCode };
                var students = await SelteRia.Business.StudentData.GetStudents(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                if (students == null)
                {
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access Student with studentCode: {studentCode}");
                }
            }
        }

        public static async Task CheckTeacherAccess(int teacherId, int requestorId)
        {
            await CheckTeacherAccess(new List<int> { teacherId }, requestorId);
        }
        public static async Task CheckTeacherAccess(IEnumerable<int> ids, int requestorId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("CheckTeacherAccess (");
            sql.Append(ArrayToString(ids));
            sql.Append(") for UserId: ");
            sql.Append(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                var teachers = await SelteRia.Business.TeacherData.GetTeachers(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                if (teachers != null)
                {
                    //contains check failure
                    if (teachers.Count != ids.Distinct().Count())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
                else
                {
                    //none of the requested records is accessible
                    if (ids.Any())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
            }
        }

        public static async Task CheckTeacherAccess(string teacherCode, int requestorId)
        {
            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);
                var query = new QueryParameters { TeacherID = teacherCode };
                var teachers = await SelteRia.Business.TeacherData.GetTeachers(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                if (teachers == null)
                {
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access Teacher with teacherCode: {teacherCode}");
                }
            }
        }

        public static async Task CheckSubjectAccess(int subjectId, int requestorId)
        {
            await CheckSubjectAccess(new List<int> { subjectId }, requestorId);
        }
        public static async Task CheckSubjectAccess(IEnumerable<int> ids, int requestorId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("CheckSubjectAccess (");
            sql.Append(ArrayToString(ids));
            sql.Append(") for UserId: ");
            sql.Append(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                var subjects = await SelteRia.Business.SubjectData.GetSubjects(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                if (subjects != null)
                {
                    //contains check failure
                    if (subjects.Count != ids.Distinct().Count())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
                else
                {
                    //none of the requested records is accessible
                    if (ids.Any())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
            }
        }

        public static async Task CheckSubjectAccess(string subjectCode, int requestorId)
        {
            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);
                var query = new QueryParameters { SubjectCode = subjectCode };
                var subjects = await SelteRia.Business.SubjectData.GetSubjects(
                        data: data,
                        queryParameters: query,
                        contextFilters: filters);

                if (subjects == null)
                {
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access Subject with subjectCode: {subjectCode}");
                }
            }
        }

        public static async Task CheckSOFAccess(int sofId, int requestorId)
        {
            await CheckSOFAccess(new List<int> { sofId }, requestorId);
        }
        public static async Task CheckSOFAccess(IEnumerable<int> ids, int requestorId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("CheckSOFAccess (");
            sql.Append(ArrayToString(ids));
            sql.Append(") for UserId: ");
            sql.Append(requestorId);

            using (DataAccess data = await DataAccess.GetDataAccess())
            {
                var filters = QueryFilterContainer.GetQueryFilterContainer(data, requestorId);

                var query = new QueryParameters { By = QueryBy.IDArray, IdArray = ids.ToList() };
                var services = await SelteRia.Business.SOFData.GetSOFs(data: data, queryParameters: query, contextFilters: filters);

                if (services != null)
                {
                    //contains check failure
                    if (services.Count != ids.Distinct().Count())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
                else
                {
                    //none of the requested records is accessible
                    if (ids.Any())
                        throw new UnauthorizedAccessException(sql.ToString());
                }
            }
        }
    }
}

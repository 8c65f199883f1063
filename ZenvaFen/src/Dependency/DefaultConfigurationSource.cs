/*
 * Builds the per-request configuration by loading the current school, user and optional custom
 * data in parallel through DependencyResolver, then pairing them with the SessionTimeout claim.
 */
using ZenvaFen.Session;

namespace ZenvaFen.Dependency
{
    public class DefaultConfigurationSource : IConfigurationSource
    {
        #region GetConfiguration
        public async System.Threading.Tasks.Task<IConfiguration<object>> GetConfiguration(Microsoft.AspNetCore.Http.ISession session, long fileId, DateTime? date)
        {
            int sessionTimeout = SessionAccess.GetClaim<int>("SessionTimeout");

            ISchool school = null;
            IUser user = null;
            object customData = null;

            // Each lambda writes into a captured local, so the locals are only read after WhenAll
            // below completes.
            Func<Task> loadSchool = async () => school = await DependencyResolver.Resolve<ISchoolSource>().CurrentSchool();
            Func<Task> loadUser = async () => user = await DependencyResolver.Resolve<IUserSource>().CurrentUser();
            Func<Task> loadCustomData = async () =>
            {
                ICustomConfigurationSource customConfig = DependencyResolver.Resolve<ICustomConfigurationSource>();
                // With no ICustomConfigurationSource resolved, CustomData stays null.
                customData = customConfig == null ? null : await customConfig.GetCustomConfiguration(fileId, date);
            };

            // If any load faults, awaiting WhenAll rethrows and no configuration is returned.
            await Task.WhenAll([loadSchool(), loadUser(), loadCustomData(),]);

            return new DefaultIConfiguration(){School = school, User = user, SessionLength = sessionTimeout, CustomData = customData};
        }

        #endregion
    }
}

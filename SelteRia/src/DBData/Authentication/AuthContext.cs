/*
 * Entity Framework Core context for the authentication data. Its sets map users, schools, client
 * applications, sessions, tokens and related records, and OnModelCreating adds relationships,
 * composite keys and provider adjustments. Callers set the connection string through
 * ConfigureContext and then obtain contexts from GetContext. GetContext lazily builds one shared
 * pooled factory for SQL Server or PostgreSQL. The stored procedure wrapper at the end runs on its
 * own pooled context and returns rows as arrays.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using SelteRia.DBData.Authentication.Model;
using System.Threading.Tasks;
using ZenvaFen.Extensions;
using System.Data.Common;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.SPModels;
using Microsoft.Data.SqlClient;

namespace SelteRia.DBData.Authentication
{
    public class AuthContext : DbContext
    {
        /// <summary>
        /// Built on the first GetContext call and reused afterwards, so the connection string and
        /// retry choice in force at that moment apply to every later pooled context.
        /// </summary>
        static PooledDbContextFactory<AuthContext> __factory;
        public static string ConnectionString { get; set; }

        public DbSet<School> Schools { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<ClientApplication> Applications { get; set; }
        public DbSet<ClientApplicationVersion> ApplicationVersions { get; set; }
        public DbSet<RecoveryToken> RecoveryTokens { get; set; }
        public DbSet<SAMLIdentityProvider> SAMLIdentityProviders { get; set; }
        public DbSet<UserPasswordHistory> PasswordHistory { get; set; }
        public DbSet<UserTwoFactor> UserTwoFactors { get; set; }
        public DbSet<UserFido2> UserFido2s { get; set; }
        public DbSet<SupportUser> SupportUsers { get; set; }
        public DbSet<MultiSiteUser> MultiSiteUsers { get; set; }
        public DbSet<AdminUser> AdminUsers { get; set; }
        public DbSet<ActivationToken> ActivationTokens { get; set; }
        public DbSet<MaintenanceMessage> MaintenanceMessages { get; set; }
        public DbSet<UserSession> UserSessions { get; set; }
        public DbSet<Export> Exports { get; set; }
        public DbSet<ParentConfirmation> ParentConfirmations { get; set; }
        public DbSet<Subscription> Subscriptions { get; set; }
        public DbSet<DatabaseMigration> DatabaseMigrations { get; set; }
        public DbSet<AccessLog> AccessLogs { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // ClientCascade makes EF delete the dependents it has loaded when their principal is
            // deleted, without asking the database to cascade.
            modelBuilder.Entity<UserPasswordHistory>().HasOne(a => a.User).WithMany(a => a.PasswordHistory).HasForeignKey(a => a.UserID).OnDelete(DeleteBehavior.ClientCascade);
            modelBuilder.Entity<ClientApplication>().HasOne(a => a.School).WithMany(a => a.Applications).HasForeignKey(a => a.SchoolID).OnDelete(DeleteBehavior.ClientCascade);
            modelBuilder.Entity<ClientApplicationVersion>().HasOne(a => a.Application).WithMany(a => a.Versions).HasForeignKey(a => a.ApplicationID).OnDelete(DeleteBehavior.ClientCascade);
            modelBuilder.Entity<Subscription>().HasOne(a => a.School).WithMany(a => a.Subscriptions).HasForeignKey(a => a.SchoolID).OnDelete(DeleteBehavior.ClientCascade);

            // Composite keys are given by property name. For example, a user has at most one
            // two-factor row per Type and one password history row per CreatedOn value.
            modelBuilder.Entity<UserTwoFactor>().HasKey(new string[]{ "UserID", "Type" });
            modelBuilder.Entity<Subscription>().HasKey(new string[]{ "SchoolID", "ApplicationID" });
            modelBuilder.Entity<UserPasswordHistory>().HasKey(new string[] { "UserID", "CreatedOn" });
            modelBuilder.Entity<UserSchoolLink>().HasKey(new string[] { "UserID", "SchoolID" });
            modelBuilder.Entity<UserFido2>().HasKey(new string[] { "UserID", "CredentialId" });
            modelBuilder.Entity<ClientApplicationVersion>().HasKey(new string[] { "ApplicationID", "Version" });
            // Checked against the provider this context was built with, so the same model code
            // serves both back ends.
            if (Database.IsNpgsql())
                TDSContext.AdjustForPostgreSQL(modelBuilder);
            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// Used by the pooled factory, which creates instances through this options constructor.
        /// </summary>
        public AuthContext(DbContextOptions<AuthContext> options) : base(options) { }

        /// <summary>
        /// A context of its own, outside the pool, on the static ConnectionString and with no retry
        /// strategy. Internal: the
        /// pooled factory in GetContext needs the options constructor to be the only public one.
        /// </summary>
        internal AuthContext() : base(UseProvider(new DbContextOptionsBuilder<AuthContext>(), true).Options) { }

        /// <summary>SQL Server, or its PostgreSQL stand-in when TDSContext.IsPostgreSQL (no retry strategy there).</summary>
        static DbContextOptionsBuilder<AuthContext> UseProvider(DbContextOptionsBuilder<AuthContext> builder, bool noRetry) => TDSContext.IsPostgreSQL
            ? builder.UseNpgsql(ConnectionString)
            : builder.UseSqlServer(ConnectionString, options =>
            {
                // With retries on, a failed SQL Server operation is retried up to 5 times, with
                // delays capped at 10 seconds; null adds no extra error numbers to retry on.
                if (!noRetry)
                    options.EnableRetryOnFailure(5, TimeSpan.FromSeconds(10), null);
            });

        public static void ConfigureContext(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Once the factory exists, later calls ignore noRetry. For example, a first call with
        /// noRetry true leaves every later pooled context without retries.
        /// </summary>
        public static async Task<AuthContext> GetContext(bool noRetry = false)
        {
            if (__factory is null)
            {
                __factory = new PooledDbContextFactory<AuthContext>
                (
                 UseProvider(new DbContextOptionsBuilder<AuthContext>(), noRetry).Options
                );
            }
            // Each caller owns the returned context and must dispose it so that it goes back to
            // the pool.
            return await __factory.CreateDbContextAsync();
        }

        // Stored Procedures

        //select results

        private async Task<T[]> execSPSelect<T>(string procName, params DbParameter[] parameters)
        {
            // Runs on a new context from the factory rather than this instance, and that context
            // is disposed when this call ends.
            await using AuthContext context = await GetContext();
            // A single result type is passed, and only the rows of type T are taken from the
            // result set.
            ProcedureResultSet resultSet = await context.MultipleResultStoredProcedure(procName, parameters, [typeof(T)]);
            return resultSet.GetResult<T>().ToArray();
        }

        public Task<CORE_GetSessionDetails[]> CORE_GetSessionDetails(Guid authenticationToken, bool sessionRequired) => execSPSelect<CORE_GetSessionDetails>("CORE_GetSessionDetails", new SqlParameter("@AuthenticationToken", authenticationToken), new SqlParameter("@SessionRequired", sessionRequired));
    }
}

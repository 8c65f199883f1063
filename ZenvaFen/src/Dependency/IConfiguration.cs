/*
 * Contracts for per-session configuration. A source returns an IConfiguration for a session, file
 * and optional date, bundling the school, user, session length and typed custom data, while the
 * other contracts produce custom data as an untyped object. MapperFactory maps IConfiguration<>
 * onto itself.
 */
using System;
using ZenvaFen.Dependency;
using Microsoft.AspNetCore.Http;

namespace ZenvaFen.Dependency
{
    public interface IConfigurationSource
    {
        System.Threading.Tasks.Task<IConfiguration<object>> GetConfiguration(ISession session, long fileId, DateTime? date);
    }

    public interface IConfiguration<T>
    {
        ISchool School { get; set; }
        IUser User { get; set; }
        int SessionLength { get; set; }

        T CustomData { get; set; }
    }

    public interface IConfigurator
    {
        object Configure();
    }

    public interface ICustomConfigurationSource
    {
        System.Threading.Tasks.Task<object> GetCustomConfiguration(long fileId, DateTime? date);
    }
}

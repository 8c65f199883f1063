using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using ZenvaFen.TraceTools;

namespace ZenvaFen.NonHosted
{
    public class MockedHost
    {
        /// <summary>
        /// Configure the services for the service collection
        /// </summary>
        /// <param name="config">This defaults to appsettings.json.  You can pass in your memory configuration as well</param>
        /// <param name="configuration">Optinal.  Used to inject additional confurationso you dont have to pass in a new config</param>
        /// <returns></returns>
        public static IServiceProvider ConfigureServices(IConfigurationRoot config=null, Action<IServiceCollection> configuration=null)
        {
            // Used only when no root is passed: appsettings.json plus environment variables.
            // AddJsonFile is not marked optional, so the file must exist.
            config =  config ?? new ConfigurationBuilder().AddJsonFile("appsettings.json").AddEnvironmentVariables().Build();

            var services = new ServiceCollection()
                .AddCALLANIXTraceLogging(config);          

            // Runs after the trace logging registration, so the callback can add to or replace
            // those services before the provider is built.
            configuration?.Invoke(services);

            return services.BuildServiceProvider();   
        }
    }
}

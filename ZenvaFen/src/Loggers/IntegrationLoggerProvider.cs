/*
 * Creates one IntegrationLogger per category name, with names compared without regard to case. The
 * latest options are kept in a field that every logger reads through GetCurrentConfig.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Runtime.Versioning;

namespace ZenvaFen.Loggers
{
    [UnsupportedOSPlatform("browser")]    
    [ProviderAlias("IntegrationLogger")]
    public sealed class IntegrationLoggerProvider : ILoggerProvider
    {
        private readonly IDisposable _onChangeToken;
        private IntegrationLoggerConfiguration _currentConfig;
        private readonly ConcurrentDictionary<string, IntegrationLogger> _loggers =
            new ConcurrentDictionary<string, IntegrationLogger>(StringComparer.OrdinalIgnoreCase);

        public IntegrationLoggerProvider(
            IOptionsMonitor<IntegrationLoggerConfiguration> config)
        {
            _currentConfig = config.CurrentValue;
            // The change callback swaps the field, so loggers already handed out see new settings
            // on their next call.
            _onChangeToken = config.OnChange(updatedConfig => _currentConfig = updatedConfig);
        }

        public ILogger CreateLogger(string categoryName) =>
            _loggers.GetOrAdd(categoryName, name => new IntegrationLogger(name, GetCurrentConfig));

        private IntegrationLoggerConfiguration GetCurrentConfig() => _currentConfig;

        /// <summary>
        /// Disposing also stops the change subscription.
        /// </summary>
        public void Dispose()
        {
            _loggers.Clear();
            _onChangeToken.Dispose();
        }
    }
}

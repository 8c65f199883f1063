/*
 * Keeps per-client rate-limit policies in the client policy store in step with tier assignments. A
 * timer reruns ProcessRules every two minutes. Each run registers the OPTIONS policy at tier 1,
 * then each client tier reported by every resolved IRateLimitRuleLoader. AddRule removes a
 * client's policy for tier -1; for other tiers it writes one rule per tiered period with that
 * tier's limit.
 */
using System;
using System.Linq;
using ZenvaFen.Dependency;
using System.Threading;
using Microsoft.Extensions.Options;
using AspNetCoreRateLimit;

namespace ZenvaFen.RateLimiting
{
    public class CALLANIXRateLimitingPolicy : ITTSRateLimitingPolicy
    {
        /// <summary>
        /// Created once per process; the middleware assigns it to OPTIONS requests.
        /// </summary>
        public static readonly string OptionsPolicy = Guid.NewGuid().ToString().ToUpper();
        #region Private Properties
        private readonly Timer _timer;
        private readonly IOptions<ClientRateLimitOptions> _optionsAccessor;
        private readonly IClientPolicyStore _clientPolicyStore;
        /// <summary>
        /// Tier 1 is effectively unlimited, and tiers 2, 3 and 4 allow successively fewer requests;
        /// for example, tier 3 allows 120 per minute. Any other tier or period falls through to 0.
        /// </summary>
        private double GetTierLimit(string period, string tier)
        {
            switch (tier)
            {
                case "1":
                    switch (period)
                    {
                        case "1s": return double.MaxValue;
                        case "1m": return double.MaxValue;
                        case "1h": return double.MaxValue;
                        case "24h": return double.MaxValue;
                    }
                    break;
                case "2":
                    switch (period)
                    {
                        case "1s": return 30;
                        case "1m": return 240;
                        case "1h": return 15000;
                        case "24h": return 400000;
                    }
                    break;
                case "3":
                    switch (period)
                    {
                        case "1s": return 20;
                        case "1m": return 120;
                        case "1h": return 7500;
                        case "24h": return 200000;
                    }
                    break;
                case "4":
                    switch (period)
                    {
                        case "1s": return 10;
                        case "1m": return 60;
                        case "1h": return 4000;
                        case "24h": return 100000;
                    }
                    break;
            }

            return 0;
        }
        /// <summary>
        /// These names must match the period cases in GetTierLimit, or the rules get a limit of 0.
        /// </summary>
        private string[] tieredPeriods = new string[] { "1s", "1m", "1h", "24h" };


        #endregion
        #region Constructors
        public CALLANIXRateLimitingPolicy(IOptions<ClientRateLimitOptions> optionsAccessor, IClientPolicyStore clientPolicyStore)
        {
            _optionsAccessor = optionsAccessor;
            _clientPolicyStore = clientPolicyStore;
            // Fires ProcessRules at once and then every 120000 ms on a thread-pool thread; the
            // field keeps the timer referenced.
            _timer = new Timer(ProcessRules, null, 0, 120000);
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Interval processing of client rate limits
        /// </summary>
        private void ProcessRules(object stateInfo)
        {
            AddRule(OptionsPolicy, "1");
            var loaders = DependencyResolver.ResolveAll<IRateLimitRuleLoader>();
            foreach (var loader in loaders)
            {
                foreach (var rule in loader.GetClientTiers())
                    AddRule(rule.Key, rule.Value);
            }

        }
        /// <summary>
        /// As async void, AddRule is not awaited by ProcessRules, so calls for different clients
        /// can overlap.
        /// </summary>
        private async void AddRule(string client, string tier)
        {
            // The store key is ClientPolicyPrefix, an underscore and the client id, so prefix cp
            // and client 42 give cp_42. The existence check runs only for tier -1.
            var exists = tier == "-1" && await _clientPolicyStore.ExistsAsync(_optionsAccessor.Value.ClientPolicyPrefix + "_" + client);
            if (tier == "-1")
            {
                if (exists)
                    await _clientPolicyStore.RemoveAsync(_optionsAccessor.Value.ClientPolicyPrefix + "_" + client);
                return;
            }
            else
            {
                // A client with no stored policy starts with an empty rule list, so it takes the
                // else branch below.
                var policy = !await _clientPolicyStore.ExistsAsync(_optionsAccessor.Value.ClientPolicyPrefix + "_" + client) ? 
                    new ClientRateLimitPolicy() { ClientId = client, Rules = new System.Collections.Generic.List<RateLimitRule>() } : await _clientPolicyStore.GetAsync(_optionsAccessor.Value.ClientPolicyPrefix + "_" + client);
                if (policy.Rules.Any())
                {
                    // Expects one rule per tiered period in a stored policy; a missing one is
                    // added.
                    foreach (var period in tieredPeriods)
                    {
                        // An existing rule for the period gets the current tier's limit, and rules
                        // for other periods are kept.
                        var rule = policy.Rules.FirstOrDefault(item => item.Period == period);
                        if (rule == null)
                            policy.Rules.Add(new RateLimitRule() { Endpoint = "*/api/", Period = period, Limit = GetTierLimit(period, tier) });
                        else
                            rule.Limit = GetTierLimit(period, tier);
                    }
                }
                else
                {
                    foreach (var period in tieredPeriods)
                        policy.Rules.Add(new RateLimitRule() { Endpoint = "*/api/", Period = period, Limit = GetTierLimit(period, tier) });
                }
                // The policy is written back on every tick, even when no limit changed.
                await _clientPolicyStore.SetAsync(_optionsAccessor.Value.ClientPolicyPrefix + "_" + client, policy);
            }
        }
        #endregion
    }
}

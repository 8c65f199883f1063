namespace ZenvaFen.RateLimiting
{
    /// <summary>
    /// The rate limiting policy held as a singleton; CALLANIXRateLimitingPolicy keeps the client
    /// policy store filled from the loaded tiers.
    /// </summary>
    public interface ITTSRateLimitingPolicy
    {
    }
}

/*
 * Signals a stale nonce. It derives from UnauthorizedAccessException, so handlers for that type
 * also catch it.
 */
using System;

namespace SelteRia.Model;

public class StaleNonceException : UnauthorizedAccessException
{
    public StaleNonceException(string message) : base(message) { }
}

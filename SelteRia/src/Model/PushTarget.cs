/*
 * Describes a push target: an endpoint, an optional expiry time, and a P256DH key and Auth value.
 */
using System;

namespace SelteRia.Model;

public class PushTarget
{
    public DateTime? ExpirationTime { get; set; }
    public string Endpoint { get; set; }
    public PushTargetKeys Keys { get; set; }
}

public class PushTargetKeys
{
    public string P256DH { get; set; }
    public string Auth { get; set; }
}

/*
 * Holds two migration settings: a NotBefore date and whether logs are included.
 */
using System;

namespace SelteRia.Model;

public class MigrationOptions
{
    public DateTime NotBefore { get; set; }
    public bool IncludeLogs { get; set; }
}

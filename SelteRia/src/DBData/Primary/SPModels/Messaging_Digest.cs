/*
 * Property-only type with a Guid Id, Content, a single Recipients string and an int Sender. Read
 * and Broadcast are nullable bools, so each has three states.
 */
using System;

namespace SelteRia.DBData.Primary.SPModels;

public partial class Messaging_Digest
{
    public Guid Id { get; set; }

    public string Content { get; set; }

    public string Recipients { get; set; }

    public DateTime CreateOn { get; set; }

    public int Sender { get; set; }

    public bool? Read { get; set; }

    public bool? Broadcast { get; set; }
}

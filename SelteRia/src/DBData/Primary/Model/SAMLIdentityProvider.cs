using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// Describes a SAML 2 Identity Provider (IdP).
/// </summary>
[Table("SAMLIdentityProvider")]
public class SAMLIdentityProvider
{
    /// <summary>
    /// Primary key for the identity provider.
    /// </summary>
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// Unique ID for the school this provider is associated with.
    /// </summary>
    public int SchoolID { get; set; }

    /// <summary>
    /// The 'Login' or 'entry' URL that accepts auth request redirects for this provider.
    /// </summary>
    [Required]
    [StringLength(400)]
    public string Login { get; set; }

    /// <summary>
    /// The 'Logout' URL that accepts logout request redirects for this provider.
    /// </summary>
    [Required]
    [StringLength(400)]
    public string Logout { get; set; }

    /// <summary>
    /// The SAML signing certificate's thumbprint (Fingerprint in the SAML documents.)
    /// </summary>
    [Required]
    [StringLength(100)]
    public string Fingerprint { get; set; }

    /// <summary>
    /// Denotes the type of identifier in SAML auth responses which should be matched to TDS logonNames.
    /// </summary>
    public int MatchOn { get; set; }
    /// <summary>
    /// Object part of SAMLIdentityProvider.SchoolID foreign key into School.ID.
    /// </summary>
    [ForeignKey("SchoolID")]
    [InverseProperty("SAMLIdentityProviders")]
    public virtual School School { get; set; }
}

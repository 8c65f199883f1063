/*
 * Entity Framework Core entity describing a client application: its tokens, paths, permission
 * values, certificate details and flags, optionally linked to a School. Subscriptions and
 * per-version path sets hang off it as related rows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Authentication.Model
{
	public class ClientApplication
	{
		/// <summary>
		/// Starts both collections as empty sets, so a new instance can take subscriptions or
		/// versions without a null check.
		/// </summary>
		public ClientApplication()
		{
			Subscriptions = new HashSet<Subscription>();
			Versions = new HashSet<ClientApplicationVersion>();
		}

		[Key]
		public long ApplicationID { get; set; }
		public long? SchoolID { get; set; }
		public string Name { get; set; } = null!;
		public string? Description { get; set; }
		public Guid ApplicationToken { get; set; }
		public Guid SharedSecret { get; set; }
		public string LogoFile { get; set; } = null!;
		public string ApplicationPath { get; set; } = null!;
		public string ResponsePath { get; set; } = null!;
		public string? LoginPath { get; set; }
		public string? LogoutPath { get; set; }
		public bool StrictPaths { get; set; }
		/// <summary>
		/// Six permission values, split by read or write and by single, multi or admin scope.
		/// </summary>
		public long ReadSinglePermissions { get; set; }
		public long ReadMultiPermissions { get; set; }
		public long ReadAdminPermissions { get; set; }
		public long WriteSinglePermissions { get; set; }
		public long WriteMultiPermissions { get; set; }
		public long WriteAdminPermissions { get; set; }
		public string? Certificate { get; set; }
		public string? CertificateFingerprint { get; set; }
		public DateTime? CertificateExpiry { get; set; } = null!;
		public int Order { get; set; }
		/// <summary>
		/// Set when the source SchoolID is 0, a system shared by every school.
		/// </summary>
		public bool Shared { get; set; }
		public bool Live { get; set; }

		public virtual School School { get; set; } = null!;
		public ICollection<Subscription> Subscriptions { get; set; }
		/// <summary>
		/// Each version row repeats this class's four path fields under its own version string.
		/// </summary>
		public ICollection<ClientApplicationVersion> Versions { get; set; }
	}
}

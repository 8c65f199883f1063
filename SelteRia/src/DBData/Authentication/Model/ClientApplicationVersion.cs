/*
 * Entity Framework Core entity holding one set of application, response, login and logout paths
 * for a ClientApplication under a version string.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Authentication.Model
{
    public class ClientApplicationVersion
	{
		[Key]
		public long ApplicationID { get; set; }
		[Key]
		public string Version { get; set; } = null!;
		/// <summary>
		/// Nothing here limits how many versions of one application have Default set.
		/// </summary>
		public bool Default { get; set; } = false!;
		public string ApplicationPath { get; set; } = null!;
		public string ResponsePath { get; set; } = null!;
		public string? LoginPath { get; set; }
		public string? LogoutPath { get; set; }

		public virtual ClientApplication Application { get; set; } = null!;
	}
}

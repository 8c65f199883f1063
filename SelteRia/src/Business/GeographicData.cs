/*
 * Reads country and state reference data through a new TDSContext that is opened and disposed
 * inside each call, so the methods share no state and need no call order. The list methods wrap
 * each entity in TDS_Country or TDS_State. The lookups return an empty string, zero or null when
 * the input is null or nothing matches. GetCountryForIP instead asks the IpData service for a
 * country name and turns every failure into fixed text.
 */
using IpData;
using IpData.Models;
using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx;
using Nito.AsyncEx.Synchronous;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using ZenvaFen.Settings;

namespace SelteRia.Business
{
	public class GeographicData
	{
		public static async Task<IEnumerable<TDS_Country>> GetCountryList()
		{
			var result = new List<TDS_Country>();

			using (var db = new TDSContext())
			{
				foreach (var country in await db.Countries.Select(p => p).ToArrayAsync())
				{
					result.Add(new TDS_Country(country));
				}
			}
			return result;
		}

		public static async Task<IEnumerable<TDS_State>> GetStateList(int countryId)
		{
			var result = new List<TDS_State>();

			using (var db = new TDSContext())
			{
				foreach (var state in await db.States.Where(p => p.CountryID.Equals(countryId)).ToArrayAsync())
				{
					result.Add(new TDS_State(state));
				}
			}
			return result;
		}

		public static async Task<Dictionary<int, List<TDS_State>>> GetStateListAll()
		{
			Dictionary<int, List<TDS_State>> result;

			using (var db = new TDSContext())
			{
				// All states are loaded, then grouped in memory. For rows with CountryID 1, 1 and
				// 2 the result is {1: two states, 2: one state}, and a country without states gets
				// no key.
				result = (await db.States.ToArrayAsync())
					.GroupBy(p => p.CountryID)
					.Select(p => new { CountryID = p.Key, States = p.Select(a => new TDS_State(a)) })
					.ToDictionary(a => a.CountryID, b => b.States.ToList())
					;
			}
			return result;
		}

		public static async Task<string> GetStateName(int? stateId)
		{
			var stateName = "";

			if (stateId.HasValue)
			{
				using (var db = new TDSContext())
				{
					// An unknown ID leaves the empty string in place.
					var query = await db.States.Where(p => p.ID.Equals(stateId)).FirstOrDefaultAsync();
					if (query != null)
					{ stateName = query.Name; }
				}
			}
			return stateName;
		}

		public static int? GetStateID(string stateName)
		{
			int? result = null;
			if (stateName != null)
			{
				using (var db = new TDSContext())
				{
					var query = db.States.Where(p => p.Name.Equals(stateName));
					// Any and FirstOrDefault run as two separate queries.
					if (query.Any())
					{
						var state = query.FirstOrDefault();
						result = state.ID;
					}
				}
			}
			return result;
		}

		public static State GetState(string stateName)
		{
			State? result = null;
			if (stateName != null)
			{
				using (var db = new TDSContext())
				{
					var query = db.States.Where(p => p.Name.Equals(stateName));
					// When more than one state shares the name, the first match is taken,
					// as GetStateID does.
					if (query.Any())
					{ result = query.First(); }
				}
			}
			return result;
		}

		public static async Task<string> GetCountryName(int? countryId)
		{
			var countryName = "";
			if (countryId.HasValue)
			{
				using (var db = new TDSContext())
				{
					var query = await db.Countries.Where(p => p.ID.Equals(countryId)).FirstOrDefaultAsync();
					if (query != null)
					{ countryName = query.Name; }
				}
			}
			return countryName;
		}

		public static async Task<int> GetCountryCode(int? countryId)
		{
			var countryCode = 0;
			if (countryId.HasValue)
			{
				using (var db = new TDSContext())
				{
					var query = await db.Countries.Where(p => p.ID.Equals(countryId)).FirstOrDefaultAsync();
					// Zero is returned both for a null ID and for an ID with no matching country.
					if (query != null)
					{ countryCode = query.Code; }
				}
			}
			return countryCode;
		}

		public static int? GetCountryID(string countryName)
		{
			int? result = null;
			if (countryName != null)
			{
				using (var db = new TDSContext())
				{
					var query = db.Countries.Where(p => p.Name.Equals(countryName));
					// Unlike the state lookups, Single throws InvalidOperationException when two
					// countries share the name, and nothing here catches it.
					if (query.Any())
					{
						var p = query.Single();
						result = p.ID;
					}					
				}
			}
			return result;
		}


		public static string GetCountryForIP(string ipAddress)
		{
			string result;
			try
			{
				// Only these two exact loopback texts skip the service call.
				if (ipAddress == "127.0.0.1" || ipAddress == "::1")
				{ result = "Localhost"; }
				else
				{
					var client = new IpDataClient(Settings.GetSetting("IpDataAPIKey", "YOUR_IPDATA_API_KEY"));
					// WaitAndUnwrapException blocks the thread until the lookup finishes. It
					// rethrows the task's own exception rather than an AggregateException, and the
					// catch below handles it.
					result = client.Lookup(ipAddress, x => x.CountryName).WaitAndUnwrapException();
				}
			}
			catch(Exception ex)
			{
				// Every exception, including one from reading the setting or building the client,
				// is logged and becomes "Unknown".
				Trace.TraceError("Error in IP address lookup " + ex.Message);
				result = "Unknown";
			}
			return result;
		}
	}
}

// The server's start: a web host that serves 001's service clients from 005's business layer on their route convention
// (001 Services/ServiceClientBase.cs: POST /{Controller}/{Action}, a JSON object of the arguments by parameter name,
// Authorization: Bearer <TDSAuthorization>). appsettings.json holds the connection string TDS (a template with [DBNAME])
// and the section CALLANIX; App.config the settings 005 reads through ConfigurationManager.
// usage: cd SelteRia/Services && dotnet run   (reads appsettings.json there; listens on its Urls, http://127.0.0.1:5000)
using Microsoft.AspNetCore.Mvc.Formatters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.Services;
using ZenvaFen.Caching;
using ZenvaFen.Dependency;
using ZenvaFen.RateLimiting;
using ZenvaFen.Security.Errors;
using ZenvaFen.Session;
using ZenvaFen.Settings;
using ZenvaFen.TraceTools;
using Initialise = SelteRia.DBData.Primary.Initialise;
using Settings = ZenvaFen.Settings.Settings;

var builder = WebApplication.CreateBuilder(args);
var configuration = builder.Configuration;

builder.Services.AddCALLANIXDependency(configuration);
builder.Services.AddCALLANIXSettings(configuration);
builder.Services.AddCALLANIXTraceLogging(configuration);
// Each school's database fills [DBNAME] per call (TDSContext); the sign-in database is one of its own.
TDSContext.ConfigureContext(Settings.GetConnString("TDS"));
AuthContext.ConfigureContext(Settings.GetConnString("TDS").Replace("[DBNAME]", Settings.GetSetting("AuthenticationDatabaseName", "")));

builder.Services.AddCALLANIXHttpContextAccessor();
builder.Services.AddCALLANIXDistributedCaching();
builder.Services.AddSession();
builder.Services.AddCALLANIXRatePolicies(configuration);
// Passkeys are asserted for the sign-in site (TDS_AuthenticationPath, else this server's TDS_ServicesPath).
string signInSite = Settings.GetSetting("TDS_AuthenticationPath", Settings.GetSetting("TDS_ServicesPath", "")).TrimEnd('/');
builder.Services.AddSingleton<Fido2NetLib.IFido2>(_ => new Fido2NetLib.Fido2(new Fido2NetLib.Fido2Configuration { RPID = new Uri(signInSite).Host, RPName = "Timetabling", Origins = new HashSet<string> { signInSite } }));
builder.Services.AddControllersWithViews(options =>
{
    options.Filters.Add<ServiceFailureHandlerAttribute>();
    // Strings go out as JSON too, as the clients read every reply.
    options.OutputFormatters.RemoveType<StringOutputFormatter>();
}).AddNewtonsoftJson(options =>
{
    options.SerializerSettings.ContractResolver = new DefaultContractResolver();
    options.SerializerSettings.Converters.Add(new StringEnumConverter());
    options.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
});

var app = builder.Build();
// On a new machine the primary database is made here, as 005 makes it (its schema, seed and procedures, and the
// sign-in database with it), before anything reads it.
string primaryDatabase = Settings.GetSetting("PrimaryDatabaseName", "");
if (!await Initialise.DatabaseExists(primaryDatabase))
{
    await Initialise.InitialisePrimaryDatabase(primaryDatabase, app.Logger);
    await InitialiseSPs.InitialiseSingleSeparatedDB(primaryDatabase, app.Logger);
}
app.UseStaticHttpContext(app.Environment);
app.ConfigureCALLANIXDistributedCaching(app.Environment.ApplicationName);
// The policy's constructor starts the timer that loads the client tiers (IRateLimitRuleLoader).
app.Services.GetRequiredService<ITTSRateLimitingPolicy>();
app.UseCALLANIXClientRateLimiting();
app.UseSession();
app.UseMiddleware<SessionClaimsMiddleware>();
app.MapControllerRoute("services", "{controller}/{action}");
app.Run();

/// <summary>Named for the tests' in-process host.</summary>
public partial class Program { }

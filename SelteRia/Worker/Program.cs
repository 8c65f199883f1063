// The background worker's start: beside the server's start (../Services), it consumes the Service Bus queues that 005
// sends to (QueueConsumer) and runs the scheduled jobs (ScheduledJobs), handing each to the 005 method that does it.
// appsettings.json holds the connection string TDS (a template with [DBNAME]) and the section CALLANIX, as the server's:
// ServiceBusConnection and the ServiceBusQueue_* names, WorkerUserID, the admin user the jobs run as, and
// Report_RendererPath and Report_RendererKey, the PDF renderer the scheduled reports are printed through.
// usage: cd SelteRia/Worker && dotnet run
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.Worker;
using ZenvaFen.Dependency;
using ZenvaFen.Session;
using ZenvaFen.Settings;
using ZenvaFen.TraceTools;
using Settings = ZenvaFen.Settings.Settings;

var builder = Host.CreateApplicationBuilder(args);
var configuration = builder.Configuration;

builder.Services.AddCALLANIXDependency(configuration);
builder.Services.AddCALLANIXSettings(configuration);
// 003's trace logging: the logger its own classes write through (ZenvaFen.TraceTools.Logging.GetLogger).
builder.Services.AddCALLANIXTraceLogging(configuration);
// Each school's database fills [DBNAME] per call (TDSContext); the sign-in database is one of its own.
TDSContext.ConfigureContext(Settings.GetConnString("TDS"));
AuthContext.ConfigureContext(Settings.GetConnString("TDS").Replace("[DBNAME]", Settings.GetSetting("AuthenticationDatabaseName", "")));
// No web request carries a session here: claims are kept as plain session values.
SessionAccess.Transient = true;

builder.Services.AddHostedService<QueueConsumer>();
builder.Services.AddHostedService<ScheduledJobs>();
builder.Build().Run();

// Stand-in for the platform library Braroro.Elvovia.TC.Libs.MicroserviceChassis: replaces its service host
// with a generic host that registers the file-backed stand-ins of the broker, the status map, the alarm
// store and the local store.
using System;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Braroro.Elvovia.TC.Libs.DataLayer.Alarms;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Braroro.Elvovia.TC.Libs.MicroserviceChassis
{
    /// <summary>
    /// Paths of the stand-ins' files, from the "Stubs" section, relative to the folder the program starts in.
    /// </summary>
    public class StubSettings
    {
        public string BrokerFolder { get; set; }
        public string StatusMapFile { get; set; }
        public string AlarmDefinitionsFile { get; set; }
        public string AlarmStoreFile { get; set; }
        public string RepositoryFolder { get; set; }
    }

    public static class ServiceProgram
    {
        /// <summary>
        /// Runs the program's services until it is stopped.
        /// </summary>
        public static async Task Main(DependencyFactoryBase factory, string[] args)
        {
            using var host = CreateHost(factory, args);
            await host.RunAsync();
        }

        /// <summary>
        /// Reads appsettings.json from the program's folder, then the environment and the command line.
        /// </summary>
        public static IHost CreateHost(DependencyFactoryBase factory, string[] args)
        {
            var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Services.AddSingleton(builder.Configuration.GetSection("Stubs").Get<StubSettings>() ?? new StubSettings());
            builder.Services.AddTransient<IMessageBroker, FileMessageBroker>();
            builder.Services.AddSingleton<IStatusMap, FileStatusMap>();
            builder.Services.AddSingleton<FileAlarmAgent>();
            builder.Services.AddSingleton<IAlarmAgent>(provider => provider.GetRequiredService<FileAlarmAgent>());
            builder.Services.AddSingleton<IAlarmManagerClient, AlarmManagerClient>();
            builder.Services.AddSingleton(typeof(IRepository<>), typeof(JsonFileRepository<>));
            factory.Initialize(builder.Services);
            return builder.Build();
        }
    }
}

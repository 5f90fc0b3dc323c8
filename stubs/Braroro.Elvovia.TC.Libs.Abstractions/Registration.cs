// Stand-in for the platform library Braroro.Elvovia.TC.Libs.Abstractions: replaces its hosted service base
// and the registration of configs and services.
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Config
{
    public static class ConfigRegistration
    {
        /// <summary>
        /// Binds TClass from the section its ConfigSection attribute names and registers it as TInterface.
        /// </summary>
        public static void RegisterConfig<TInterface, TClass>(this DependencyFactoryBase factory) where TInterface : class where TClass : class, TInterface, new()
        {
            string section = typeof(TClass).GetCustomAttribute<ConfigSectionAttribute>().Name;
            factory.Services.AddSingleton<TInterface>(provider => provider.GetRequiredService<IConfiguration>().GetSection(section).Get<TClass>() ?? new TClass());
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting
{
    public static class ServiceRegistration
    {
        public static void RegisterService<T>(this DependencyFactoryBase factory) where T : class, IHostedService
        {
            factory.Services.AddHostedService<T>();
        }
    }

    /// <summary>
    /// A hosted service whose start runs ExecuteAsync; StartTimer calls OnTimerElapsed on a schedule
    /// until the service stops.
    /// </summary>
    public abstract class HostedServiceBase : IHostedService, IDisposable
    {
        private Timer timer;

        public Task StartAsync(CancellationToken cancellationToken) => ExecuteAsync(cancellationToken);

        public Task StopAsync(CancellationToken cancellationToken)
        {
            timer?.Change(Timeout.Infinite, Timeout.Infinite);
            return Task.CompletedTask;
        }

        protected abstract Task ExecuteAsync(CancellationToken cancellationToken);

        protected void StartTimer(TimerOptions options)
        {
            timer = new Timer(OnTimerElapsed, null, options.Delay, options.Period);
        }

        protected virtual void OnTimerElapsed(object state)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                timer?.Dispose();
        }
    }
}

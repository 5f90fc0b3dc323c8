// Stand-in for the platform library Braroro.Elvovia.Libs.DependencyInjection: replaces its dependency
// factory, over Microsoft.Extensions.DependencyInjection.
using Microsoft.Extensions.DependencyInjection;

namespace Braroro.Elvovia.Libs.DependencyInjection
{
    /// <summary>
    /// Registers a program's classes into the host's services when the chassis initializes it.
    /// </summary>
    public abstract class DependencyFactoryBase
    {
        internal IServiceCollection Services { get; private set; }

        internal void Initialize(IServiceCollection services)
        {
            Services = services;
            OnInitialize();
        }

        protected abstract void OnInitialize();

        /// <summary>
        /// Registers one shared instance of TClass as TInterface.
        /// </summary>
        protected void RegisterType<TInterface, TClass>() where TInterface : class where TClass : class, TInterface
        {
            Services.AddSingleton<TInterface, TClass>();
        }
    }

    public abstract class DependencyFactoryBase<T> : DependencyFactoryBase where T : DependencyFactoryBase<T>, new()
    {
        public static T Instance { get; } = new T();
    }
}

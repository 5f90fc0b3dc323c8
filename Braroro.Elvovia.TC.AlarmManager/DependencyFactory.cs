/*
 * Registers the alarm manager's types with the dependency container: the alarm logic, the
 * parameter helper, the bound config section, and CoreService as the hosted service that Program
 * starts.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.AlarmManager.Config;
using Braroro.Elvovia.TC.AlarmManager.Logic;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;

namespace Braroro.Elvovia.TC.AlarmManager
{
    public sealed class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {
        protected override void OnInitialize()
        {
            RegisterType<IGenericAlarmManager, GenericAlarmManager>();
            RegisterType<IInformationFromParameter, InformationFromParameter>();
            this.RegisterConfig<IAlarmManagerConfig, AlarmManagerConfig>();
            this.RegisterService<CoreService>();
        }
    }
}

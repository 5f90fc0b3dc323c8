/*
 * The caches here depend on these config registrations: DetectorsCache takes IDetectorsCacheConfig
 * and AlarmCache takes IDiagnosticTaskConfig in their constructors. So the config registrations
 * must stay for as long as the caches are registered.
 */
using System.Collections.Concurrent;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using SurvisionAdapter.Config;
using SurvisionAdapter.Logic;
using SurvisionAdapter.Tasks;

namespace SurvisionAdapter
{
    /// <summary>
    /// Registers the caches, the task configuration and the hosted tasks with the container.
    /// </summary>
    public sealed class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {
        protected override void OnInitialize()
        {
            RegisterType<IDetectorsCache, DetectorsCache>();
            RegisterType<IAlarmCache, AlarmCache>();
            // The dictionary is registered under its own concrete type. Any constructor asking for
            // this exact dictionary type gets it through the container.
            RegisterType<ConcurrentDictionary<string, WellKnownDetectionUnitStatusType>, ConcurrentDictionary<string, WellKnownDetectionUnitStatusType>>();
            this.RegisterConfig<IDiagnosticTaskConfig, DiagnosticTaskConfig>();
            this.RegisterConfig<IMeasurementRecoveryTaskConfig, MeasurementRecoveryTaskConfig>();
            this.RegisterConfig<IDetectorsCacheConfig, DetectorsCacheConfig>();
            this.RegisterService<DiagnosticTask>();
            this.RegisterService<MeasurementRecoveryTask>();
        }
    }
}

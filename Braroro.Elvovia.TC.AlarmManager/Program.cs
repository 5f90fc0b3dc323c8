/*
 * Entry point that hands the service's DependencyFactory and the command-line arguments to the
 * shared microservice host and awaits it.
 */
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;

namespace Braroro.Elvovia.TC.AlarmManager
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            await ServiceProgram.Main(DependencyFactory.Instance, args);
        }
    }
}

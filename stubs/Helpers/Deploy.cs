// Stand-in for the outside library's deployment check: the program's build configuration ("Debug" is Development).
using System;
using System.Reflection;
using SoldeNiaTools.Enums;

namespace SoldeNiaTools.Helpers
{
    public static class Deploy
    {
        public static DeploymentEnvironments GetDeploymentEnvironment()
        {
            var configuration = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration;
            return string.Equals(configuration, "Debug", StringComparison.OrdinalIgnoreCase) ? DeploymentEnvironments.Development : DeploymentEnvironments.Production;
        }
    }
}

// Stand-in for the client's service locator (PELDEBEX.Utils.DependencyInjection, absent) on
// Microsoft.Extensions.DependencyInjection: the host registers services, the module resolves them.
using System;
using Microsoft.Extensions.DependencyInjection;

namespace PELDEBEX.Utils.DependencyInjection
{
    public static class ApplicationDependencyInjection
    {
        private static readonly IServiceCollection s_services = new ServiceCollection();
        private static IServiceProvider s_provider;

        public static IServiceProvider ServiceProvider
        {
            get
            {
                lock (s_services)
                {
                    return s_provider ??= s_services.BuildServiceProvider();
                }
            }
        }

        // Adds registrations; the provider is rebuilt on its next use.
        public static void Register(Action<IServiceCollection> register)
        {
            lock (s_services)
            {
                register(s_services);
                s_provider = null;
            }
        }
    }
}

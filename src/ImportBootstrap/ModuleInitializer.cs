/*
 * Internal class with a private static flag, empty constructors and an empty Initialize method.
 */
namespace ImportBootstrap
{
    internal class ModuleInitializer
    {
        private static bool initialized;

        public ModuleInitializer()
        {
        }

        static ModuleInitializer()
        {
        }

        internal static void Initialize()
        {
        }
    }
}

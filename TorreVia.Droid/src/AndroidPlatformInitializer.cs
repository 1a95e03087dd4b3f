/*
 * Supplies Prism's Android registration hook; RegisterTypes adds nothing, so Android registers no
 * types of its own.
 */
using Akavache;
using Prism;
using Prism.Ioc;

namespace TorreVia.Droid
{
    public class AndroidPlatformInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            //no implementation needed        
        }
        
    }
}

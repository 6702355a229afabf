/*
 * Loads two assemblies from fixed paths when normal binding fails: the two-argument constructor
 * stores the run assembly's path and name, derives vee2net.dll in the same folder, and hooks the
 * handler to the current domain's AssemblyResolve event. The parameterless constructor sets
 * nothing and hooks nothing.
 */
using System;
using System.Reflection;
using System.IO;


namespace Agilent.VEE.Utils
{
    public class VeeResolver : MarshalByRefObject
    {
        // Private data
        private string m_veeRunAssemblyPath;
        private string m_veeRunNameWithoutExtension;
        private string m_vee2NetAssemblyPath;
        private string m_vee2NetWithoutExtension;

        public VeeResolver()
        {}

        public VeeResolver(string veeRunAssemblyPath, string veeRunNameWithoutExtension)
        {
            m_veeRunAssemblyPath = veeRunAssemblyPath;
            // A null name throws here.
            m_veeRunNameWithoutExtension = veeRunNameWithoutExtension.ToLower();
           
            m_vee2NetAssemblyPath = Path.Combine(Path.GetDirectoryName(m_veeRunAssemblyPath), "vee2net.dll");
            m_vee2NetWithoutExtension = "vee2net";

            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveHandler);
        }
        
        public override Object InitializeLifetimeService()
        {
            // Returning null gives this remoted object an infinite lease, so proxies held from
            // another domain do not expire.
            return null;
        }

        public Assembly AssemblyResolveHandler(Object sender, ResolveEventArgs args)
        {
            Assembly assembly = null;

            // For example, "Vee2Net, Version=..., Culture=neutral" becomes "vee2net, ...", which
            // the prefix test below maps to vee2net.dll.
            string s = args.Name.ToLower();

            // The requested name and the stored prefixes are both lowercased, so any case matches.
            // Unmatched names return null to let other handlers or the default failure apply.
            if (s.IndexOf(m_veeRunNameWithoutExtension) == 0)
                assembly = Assembly.LoadFrom(m_veeRunAssemblyPath);
            else if (s.IndexOf(m_vee2NetWithoutExtension) == 0)
                assembly = Assembly.LoadFrom(m_vee2NetAssemblyPath);

            return assembly;
        }
    }
}

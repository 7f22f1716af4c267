/*
 * Loads an assembly from a path and returns null on any failure; MarshalByRefObject lets callers
 * use an instance by reference across domains.
 */
using System;
using System.Reflection;

namespace UpdaterWPF
{
    public class Proxy : MarshalByRefObject
    {
        public Assembly GetAssembly(string assemblyPath)
        {
            try
            {
                return Assembly.LoadFrom(assemblyPath);
            }
            catch (Exception) 
            {
                return null;
            }
        }
    }

}

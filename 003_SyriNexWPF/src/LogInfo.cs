/*
 * Holds one log entry's name, description and status as a mutable value type.
 */
using System.Runtime.CompilerServices;

namespace SyriNex.WPF {
    public struct LogInfo {
        public string sName;
        public string sDescription;
        public ELogStatus eStatus;
        
    }
}

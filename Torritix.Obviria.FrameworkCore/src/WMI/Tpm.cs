using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// Win32_Tpm: the machine's Trusted Platform Module. The methods return WMI's result code.
    /// </summary>
    public class Tpm : WmiObject
    {
        private const string _Scope = @"root\CIMV2\Security\MicrosoftTpm";
        private const string _ClassName = "Win32_Tpm";

        public Tpm() : base(_Scope, _ClassName, Query(_Scope, _ClassName).First()) { }

        public uint IsActivated(out bool isActivated)
        {
            return Ask(nameof(IsActivated), out isActivated);
        }

        public uint IsEnabled(out bool isEnabled)
        {
            return Ask(nameof(IsEnabled), out isEnabled);
        }

        public uint IsOwned(out bool isOwned)
        {
            return Ask(nameof(IsOwned), out isOwned);
        }

        /// <summary>
        /// Each of these methods has one out-parameter named like the method.
        /// </summary>
        private uint Ask(string methodName, out bool answer)
        {
            IDictionary<string, object> result = Invoke(methodName);
            answer = Out<bool>(result, methodName);
            return Out<uint>(result, "ReturnValue");
        }
    }
}

// Stand-in for Microsoft Enterprise Library's Exception Handling Application Block, which no
// package registry serves. Only the member that this component calls is here.
using System;
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling
{
    /// <summary>
    /// Handles an exception under a named policy.
    /// </summary>
    public static class ExceptionPolicy
    {
        /// <summary>
        /// Writes the exception under the policy's name to System.Diagnostics.Trace and returns
        /// true, so that the caller rethrows it.
        /// </summary>
        public static bool HandleException(Exception exceptionToHandle, string policyName)
        {
            Trace.WriteLine(exceptionToHandle.ToString(), policyName);
            return true;
        }
    }
}

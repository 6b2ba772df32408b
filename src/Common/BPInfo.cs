using System;
using System.Globalization;
using System.Reflection;

namespace BelneLia.BatchPlus.Common
{
    /// <summary>
    /// Facts about this Batch Plus build that the component writes into its results.
    /// </summary>
    public sealed class BPInfo
    {
        private BPInfo()
        {
        }

        /// <summary>
        /// Name of the exception handling policy that every handled exception goes to.
        /// </summary>
        public static string ExceptionPolicy
        {
            get { return "Batch Plus Policy"; }
        }

        /// <summary>
        /// The file version of this assembly.
        /// </summary>
        public static string BatchPlusFileVersion
        {
            get
            {
                AssemblyFileVersionAttribute fileVersion = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(
                    typeof(BPInfo).Assembly, typeof(AssemblyFileVersionAttribute));
                return fileVersion.Version;
            }
        }

        /// <summary>
        /// The present time, written in the invariant culture.
        /// </summary>
        public static string ConversionDate
        {
            get { return DateTime.Now.ToString(CultureInfo.InvariantCulture); }
        }
    }
}

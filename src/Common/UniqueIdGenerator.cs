using System;
using System.Globalization;

namespace BelneLia.BatchPlus.Common
{
    /// <summary>
    /// Extension object (urn:IDGenerator) that gives the style sheets unique IDs.
    /// </summary>
    public class UniqueIdGenerator
    {
        private int m_nLastID;

        /// <summary>
        /// Returns the next ID of this generator: 1, 2, 3...
        /// </summary>
        public string NewID()
        {
            m_nLastID++;
            return m_nLastID.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns a new GUID, such as {1B3C...}.
        /// </summary>
        public string NewGUID()
        {
            return Guid.NewGuid().ToString("B");
        }
    }
}

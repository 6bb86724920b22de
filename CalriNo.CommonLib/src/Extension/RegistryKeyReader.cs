using System;

namespace CalriNo.CommonLib.Extension
{
    /// <summary>
    /// Base of the Registry Key Writer: holds the message of the last registry error
    /// </summary>
    public class RegistryKeyReader
    {
        /// <summary>
        /// Message of the last failed registry call; null after a successful one
        /// </summary>
        protected string strRegError;

        /// <summary>
        /// Default Ctor
        /// </summary>
        public RegistryKeyReader()
        {
        }
    }
}

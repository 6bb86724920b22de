/*
 * Abstract base for the protocol configuration readers: subclasses supply their default file name,
 * type tag and version, while the base keeps a server name and MAC address string that start empty
 * and can only be read from outside.
 */
namespace CalriNo.CommonLib.Protocol
{
    public abstract class BaseConfig
    {
        #region Public Member
        public static int iIPLength = 8;
        #endregion

        #region Private Member
        #region Member Variables
        protected string m_strServerName;
        protected string macAddress;
        #endregion
        #endregion

        #region Properties
        public abstract string DefaultFileName { get; }
        public string MACAddressString { get { return macAddress; } }
        public string ServerName { get { return m_strServerName; } }
        public abstract string Type { get; }
        public abstract string Version { get; }
        #endregion

        #region Ctor and Dtor
        protected BaseConfig()
        {
            m_strServerName = "";
            macAddress = "";
        }
        #endregion
    }
}

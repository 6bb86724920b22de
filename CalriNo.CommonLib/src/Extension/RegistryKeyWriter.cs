using System;
using Microsoft.Win32;

namespace CalriNo.CommonLib.Extension
{
    /// <summary>
    /// Implementation of the Registry Key Writer
    /// </summary>
    public class RegistryKeyWriter : RegistryKeyReader
    {
        #region Ctor and Dtor

        /// <summary>
        /// Default Ctor
        /// </summary>
        public RegistryKeyWriter()
            : base()
        {
        }
        #endregion

        #region Registry Write-Only Functions
        /// <summary>
        /// Set Binary Registry Value
        /// </summary>
        /// <param name="hiveKey">Registry Hive Key</param>
        /// <param name="strSubKey">Sub Registry Key</param>
        /// <param name="strValue">Name of entry</param>
        /// <param name="abData">binary data</param>
        public void SetBinaryValue(RegistryKey hiveKey, string strSubKey, string strValue, Byte[] abData)
        {
            // No error is thrown out of this method. A failure leaves its message in strRegError,
            // which is reset to null only after a successful write.
            RegistryKey oSubKey = null;
            // The caller's hive key is closed on every path, so the caller cannot use it again
            // after this call.
            RegistryKey oHiveKey = hiveKey;

            try
            {
                // Creates the sub-key when it is missing, otherwise opens it for writing.
                oSubKey = oHiveKey.CreateSubKey(strSubKey);
                if (oSubKey == null)
                {
                    // Reported through strRegError rather than an exception, like every other
                    // failure here.
                    strRegError = "Cannot create/open the specified sub-key";
                    oHiveKey.Close();
                    return;
                }

                // Write Value
                oSubKey.SetValue(strValue, abData);
                oSubKey.Close();

                // Nulled after closing so the catch block cannot close the same key a second time.
                oSubKey = null;
                oHiveKey.Close();
                oHiveKey = null;
            }
            catch (Exception eX)
            {
                // Error writing key
                strRegError = eX.Message;

                // Close Sub Key
                if (oSubKey != null)
                {
                    oSubKey.Close();
                }

                // Close Hive Key
                if (oHiveKey != null)
                {
                    oHiveKey.Close();
                }
                // Returning here skips the reset below, so strRegError keeps the exception
                // message.
                return;
            }
            // Reset the error handler
            strRegError = null;
        }

        /// <summary>
        /// Set DWORD Registry Value
        /// </summary>
        /// <param name="hiveKey">Registry Hive Key</param>
        /// <param name="strSubKey">Sub Registry Key</param>
        /// <param name="strValue">Name of entry</param>
        /// <param name="dwData">32-bit DWORD</param>
        public void SetDWORDValue(RegistryKey hiveKey, string strSubKey, string strValue, int dwData)
        {
            // Same close-and-report pattern as SetBinaryValue. The int is stored as a 32-bit DWORD
            // value.
            RegistryKey oSubKey = null;
            RegistryKey oHiveKey = hiveKey;

            try
            {
                oSubKey = oHiveKey.CreateSubKey(strSubKey);
                if (oSubKey == null)
                {
                    strRegError = "Cannot create/open the specified sub-key";
                    oHiveKey.Close();
                    return;
                }

                // Write Value
                oSubKey.SetValue(strValue, dwData);
                oSubKey.Close();

                oSubKey = null;
                oHiveKey.Close();
                oHiveKey = null;
            }
            catch (Exception eX)
            {
                // Error writing key
                strRegError = eX.Message;

                // Close Sub Key
                if (oSubKey != null)
                {
                    oSubKey.Close();
                }

                // Close Hive Key
                if (oHiveKey != null)
                {
                    oHiveKey.Close();
                }
                return;
            }
            // Reset the error handler
            strRegError = null;
        }

        /// <summary>
        /// Set String Registry Value Data
        /// </summary>
        /// <param name="hiveKey">Registry Hive Key</param>
        /// <param name="strSubKey">Sub Registry Key</param>
        /// <param name="strValue">Name of entry</param>
        /// <param name="strData">data</param>
        public void SetStringValue(RegistryKey hiveKey, string strSubKey, string strValue, string strData)
        {
            // Same pattern again. A null strData makes SetValue throw, which ends in the catch
            // block with strRegError set.
            RegistryKey oSubKey = null;
            RegistryKey oHiveKey = hiveKey;

            try
            {
                oSubKey = oHiveKey.CreateSubKey(strSubKey);
                if (oSubKey == null)
                {
                    strRegError = "Cannot create/open the specified sub-key";
                    oHiveKey.Close();
                    return;
                }

                // Write Value
                oSubKey.SetValue(strValue, strData);
                oSubKey.Close();

                oSubKey = null;
                oHiveKey.Close();
                oHiveKey = null;
            }
            catch (Exception eX)
            {
                // Error writing key
                strRegError = eX.Message;

                // Close Sub Key
                if (oSubKey != null)
                {
                    oSubKey.Close();
                }

                // Close Hive Key
                if (oHiveKey != null)
                {
                    oHiveKey.Close();
                }
                return;
            }
            // Reset the error handler
            strRegError = null;
        }
        #endregion
    }
}

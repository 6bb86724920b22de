/*
 * Builds storage folder paths under a flash root and a USB root. Each root is a backslash, an
 * optional storage folder, then \LEC, and Config, Jobs and Fonts sit beneath the flash root. The
 * flash folder comes from an install-folder value in the local-machine registry and is cached in a
 * static field, while the USB folder is fixed in code.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Runtime;
using System.Windows;
using CalriNo.CommonLib.General;

namespace CalriNo.CommonLib.General
{
	/// <summary>
	/// Summary description for CommonSvrUtil.
	/// </summary>
	public class CommonSvrUtil
	{
		private static string m_strFlashPath = "";
		private static string m_strUSBPath = "";

		#region Properties

		public static string FullConfigPath
		{
			get
			{

				return Path.Combine( CommonSvrUtil.FullFlashPath, "Config");
			}
		
		}

		public static string FullFlashJobsPath
		{
			get
			{
				return Path.Combine( CommonSvrUtil.FullFlashPath, "Jobs");
			}
		}
		public static string FullFlashPath
		{			
			get
			{
				string pstr;
				string strFlash = "\\LEC";

				// Example: an install folder of Data gives \Data\LEC, and with no registry value
				// the result is just \LEC.
				pstr = (CommonSvrUtil.PermFlashStoragePath.Length <= 0) ? strFlash : "\\" + CommonSvrUtil.PermFlashStoragePath + strFlash;

				return pstr;
			}
		}

		public static string FullFontsPath
		{
			get
			{
				return Path.Combine( CommonSvrUtil.FullFlashPath, "Fonts");
			}
		}

		public static string FullUSBJobsPath
		{
			get
			{
				return Path.Combine( CommonSvrUtil.FullUSBPath, "Jobs");
			}
		}
		
		public static string FullUSBPath
		{
			get
			{
				string pstr;
				string strUSB = "\\LEC";

				pstr = (CommonSvrUtil.PermUSBStoragePath.Length <= 0) ? strUSB : "\\" + CommonSvrUtil.PermUSBStoragePath + strUSB;

				return pstr;
			}
		}


		public static string PermFlashStoragePath
		{
			get
			{
				// Only a non-empty value is cached. A missing key or value leaves the field empty,
				// so the registry is read again on every call.
				if( (CommonSvrUtil.m_strFlashPath == null) || (CommonSvrUtil.m_strFlashPath.Length == 0) )
				{
					string pstrRegLoc = @"SOFTWARE\Seltanor Technologies\WinLaseServer\Install";
					RegistryKey InstallInfoKey;
					InstallInfoKey = Registry.LocalMachine.OpenSubKey(pstrRegLoc);

					if( InstallInfoKey != null )
					{
						Object pstrInstallFolder;
						pstrInstallFolder = InstallInfoKey.GetValue("InstallFolder");
						if( pstrInstallFolder != null )
							CommonSvrUtil.m_strFlashPath = pstrInstallFolder.ToString();
						InstallInfoKey.Close();
					}
				}

				return (CommonSvrUtil.m_strFlashPath);
			}
		}
		
		public static string PermUSBStoragePath
		{
			get
			{
				string pstr;
				try
				{
					// The field is only ever set to USBFlash in this class, so FullUSBPath
					// resolves to \USBFlash\LEC.
					if( (CommonSvrUtil.m_strUSBPath == null) || (CommonSvrUtil.m_strUSBPath.Length == 0) )
						CommonSvrUtil.m_strUSBPath = "USBFlash";

					pstr = (CommonSvrUtil.m_strUSBPath == null) ? "" : CommonSvrUtil.m_strUSBPath;
				}
				catch(Exception e)
				{
					Logging.Instance.Log(Logging.ErrorLevels.Error, "Exception thrown in PermUSBStoragePath::PermFlashStorage");
					Logging.Instance.Log(Logging.ErrorLevels.Error, e.ToString());
					pstr = "";
				}

				return pstr;
			}
		}

		#endregion


	}
}

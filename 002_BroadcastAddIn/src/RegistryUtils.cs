/*
 * Asks code access security whether registry keys may be read or written, with each check logging
 * the SecurityException and returning false when denied. It also reads the registered Excel
 * version from the default value of Excel.Application\CurVer under the classes root, trying the
 * 64-bit registry view before the 32-bit one.
 */
namespace Broadcast.AddIn {
	using System;
	using System.Security;
	using System.Security.AccessControl;
	using System.Security.Permissions;
	using Microsoft.Win32;
	
	public static class RegistryUtils {
		public static Boolean CanReadWriteKey(String key) {
			try {
				RegistryPermission registryPermission = new RegistryPermission(RegistryPermissionAccess.Read | RegistryPermissionAccess.Write, key);
	
				// Demand throws SecurityException when the permission is not granted, so reaching
				// the return below means access is allowed.
				registryPermission.Demand();
			}
			catch (SecurityException ex) {
				Log.Error(ex);
	
				return false;
			}
	
			return true;
		}

		public static Boolean CanWriteKey(String key) {
			try {
				RegistryPermission registryPermission = new RegistryPermission(RegistryPermissionAccess.Write, key);
	
				registryPermission.Demand();
			}
			catch (SecurityException ex) {
				Log.Error(ex);
	
				return false;
			}
	
			return true;
		}
		
		public static Boolean CanReadKey(String key) {
			try {
				RegistryPermission registryPermission = new RegistryPermission(RegistryPermissionAccess.Read, key);
	
				registryPermission.Demand();
			}
			catch (SecurityException ex) {
				Log.Error(ex);
	
				return false;
			}
	
			return true;
		}
		
		public static Boolean CanReadKey(String key, AccessControlActions accessControl) {
			try {
				RegistryPermission registryPermission = new RegistryPermission(RegistryPermissionAccess.Read, accessControl, key);
	
				registryPermission.Demand();
			}
			catch (SecurityException ex) {
				Log.Error(ex);
	
				return false;
			}
	
			return true;
		}
		
		public static Boolean TryGetExcelVersionByRegistry(out String version) {
			RegistryKey hiveClassesRoot = null;
			
			version = String.Empty;
			
			String xlRegisterVersion = @"Excel.Application\CurVer";
	
			try {
				// A denied read permission ends the lookup with false before any key is opened.
				if (!CanReadKey(@"HKEY_CLASSES_ROOT\" + xlRegisterVersion))
					return false;
				
				hiveClassesRoot     = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64);
				Boolean returnValue = GetVersionByRegistryHive(hiveClassesRoot, xlRegisterVersion, out version);
	
				if (returnValue)
					return true;
	
				// Reached only when the 64-bit view gave no usable value, so the 32-bit view is
				// tried next.
				hiveClassesRoot = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32);
	
				returnValue     = GetVersionByRegistryHive(hiveClassesRoot, xlRegisterVersion, out version);
				
				if (returnValue)
					return true;

				return false;
			}
			catch (Exception ex) {
				Log.Error(ex);
	
				return false;
			}
		}

		private static Boolean GetVersionByRegistryHive(RegistryKey hiveClassesRoot, String xlRegisterVersion, out String xlVersion) {
			xlVersion = String.Empty;

			if (hiveClassesRoot == null)
				return false;
			
			Boolean result = false;

			try {
				using (RegistryKey curVerKey = hiveClassesRoot.OpenSubKey(xlRegisterVersion)) {
					if (curVerKey == null)
						return false;

					// An empty name reads the key's default, unnamed value.
					Object curVerValue = curVerKey.GetValue("");

					if (curVerValue == null)
						return false;

					if (String.IsNullOrEmpty(curVerValue.ToString()))
						return false;

					// Strips the prefix and appends a minor part, so "Excel.Application.16" yields
					// "16.0".
					xlVersion = curVerValue.ToString().Replace("Excel.Application.", String.Empty) + ".0";

					// A value without the dotted prefix is left intact: for example,
					// "Excel.Application" becomes "Excel.Application.0" and is rejected here.
					if (xlVersion.Contains("Excel.Application"))
						return false;
				}

				result = true;
			}
			catch (Exception ex) {
				Log.Error(ex);
	
				result = false;
			}
			
			return result;
		}
	}
}

/*
 * Keeps a named set of per-program registry values, each tied to a subkey under the program's
 * hive, and caches them in a dictionary that the indexer reads and writes through. The root hive
 * (current user or local machine) and the 32/64-bit view are chosen from the "view" and "source"
 * values under SOFTWARE\IxreNix\regSettings in the current user hive, which are created on first
 * use. The program hive is the top-level Software\<product> key when that key exists, and
 * Software\IxreNix\<product> otherwise; static helpers can move values from the first to the
 * second and restart the application. The constructors register the license and settings items,
 * and derived classes add more through AddItem. The indexer, both AddItem variants and UpdateItems
 * take one shared lock.
 */
using HIPAABase;
using HIPAABase.License;
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Management;
using System.Security;

namespace IxreNix.Common.Regitries {
	public class RegistryBase : ILicenseSettingsProvider {

		#region Fields
		/// <summary>
		/// Name of the item that SettingKeys registers, and the subkey (relative to the program
		/// hive) it lives under.
		/// </summary>
		public const string CanLoadDataInitiallyKey = "CanLoadDataInitially";
		public const string SettingsKey = "Settings";
		/// <summary>
		/// Base key opened by GetRootHive in the constructor; every item path is resolved against
		/// it, and UpdateItem reopens it.
		/// </summary>
		protected RegistryKey _currentRootHive;
		/// <summary>
		/// Relative path of the program's hive, ending in a backslash so registryPath arguments can
		/// be appended directly.
		/// </summary>
		protected string _hiveOfProgram;
		/// <summary>
		/// Guards _dictRegistryPathes; it is set in the constructor before any AddItem call, since
		/// a lock on null throws.
		/// </summary>
		readonly object _syncObject;
		/// <summary>
		/// Shared instance returned by GetInstance; the _childInstance setter in RegistryUtil also
		/// assigns it.
		/// </summary>
		protected static RegistryBase Instance { get; set; }

		/// <summary>
		/// True when SOFTWARE\&lt;product name without spaces&gt;\ exists under the root hive, e.g.
		/// "My App" checks SOFTWARE\MyApp\; any exception gives false.
		/// </summary>
		public static bool IsUsingTopLevelRegistry() {
			try {
				using var regkey = GetRootHive()
					.OpenSubKey("SOFTWARE\\" + Application.ProductName.Replace(" ", "") + "\\");
				return regkey != null;
			}
			catch {
				return false;
			}
		}

		/// <summary>
		/// Uses CreateSubKey, so the regSettings key is created if absent; the result is true only
		/// when "attempted-migrating" reads exactly "true", and false on any error.
		/// </summary>
		public static bool CheckIfUserAttemptedMigrationBefore() {
			try {
				using var regkey = GetRootHive().CreateSubKey("SOFTWARE\\IxreNix\\regSettings\\", true);
				return regkey != null && regkey.GetValue("attempted-migrating")?.ToString() == "true";
			}
			catch {
				return false;
			}
		}

		/// <summary>
		/// Moves values from the top-level program key to Software\IxreNix\&lt;product&gt;\ and
		/// restarts, so the new process's constructor no longer finds the top-level key and picks
		/// the nested hive.
		/// </summary>
		public static void MigrateKeysFromTopLevel() {
			try {
				string topLevelKeyPath = ("Software\\" +
				                          Application.ProductName.Replace(" ", "") + "\\");
				string hiveOfProgram = ("Software\\IxreNix\\" +
				                        Application.ProductName.Replace(" ", "") + "\\");

				// If the top-level key is missing, SubKeys is null and the loop throws; the outer
				// catch swallows that, so nothing is deleted and no restart happens.
				using (var SubKeys = GetRootHive().OpenSubKey(topLevelKeyPath, true))
				{
					using (var regkey = GetRootHive().CreateSubKey(hiveOfProgram, true))
					{
						// Only the values of each direct subkey are copied; values stored directly
						// on the top-level key and deeper subkeys are not carried over.
						foreach (var subKeyName in SubKeys.GetSubKeyNames())
						{
							using (var subKey = SubKeys.OpenSubKey(subKeyName))
							{
								using (var inside = regkey.CreateSubKey(subKeyName))
								{
									foreach (var valueName in subKey.GetValueNames())
									{
										inside.SetValue(valueName, subKey.GetValue(valueName));
									}
								}
							}
						}
					}
				}


				// The old tree is deleted only after every copy above has finished without an
				// exception.
				GetRootHive().DeleteSubKeyTree(topLevelKeyPath);
				
				try
				{
					// Records the attempt so CheckIfUserAttemptedMigrationBefore returns true
					// after the restart; if the root hive returns null, the same path is opened in
					// the current user hive.
					var hipaaRegKeys = GetRootHive().CreateSubKey("SOFTWARE\\IxreNix\\regSettings\\", true)
					                   ?? Registry.CurrentUser.CreateSubKey("SOFTWARE\\IxreNix\\regSettings\\", true);

					hipaaRegKeys.SetValue("attempted-migrating", "true");
				}
				catch
				{
					// ignored
				}

				// Restart launches a new instance, and Exit then ends this process at once.
				Application.Restart();
				Environment.Exit(0);
			}
			catch {

			}
		}

		/// <summary>
		/// Maps each item name to its cached value and full key path; the name alone is the key, so
		/// one name cannot be registered under two subkeys.
		/// </summary>
		protected readonly Dictionary<string, RegistryItem> _dictRegistryPathes = new Dictionary<string, RegistryItem>();

		#endregion

		#region Constructors

		/// <summary>
		/// _hiveOfProgram, _currentRootHive and _syncObject must be set before LicenseKeys and
		/// SettingKeys, because AddItem builds paths from them and locks on the sync object;
		/// derived constructors run after these registrations.
		/// </summary>
		protected RegistryBase() {
			_hiveOfProgram = IsUsingTopLevelRegistry()
				? ("Software\\" + Application.ProductName.Replace(" ", "") + "\\")
				: ("Software\\IxreNix\\" + Application.ProductName.Replace(" ", "") + "\\");

			_currentRootHive = GetRootHive();
			_syncObject = new object();

			LicenseKeys();
			SettingKeys();
		}

		/// <summary>
		/// Same as the parameterless constructor but builds the hive from appName, while the
		/// top-level check still uses Application.ProductName.
		/// </summary>
		protected RegistryBase(string appName) {
			_hiveOfProgram = IsUsingTopLevelRegistry()
				? ("Software\\" + appName.Replace(" ", "") + "\\")
				: ("Software\\IxreNix\\" + appName.Replace(" ", "") + "\\");

			_currentRootHive = GetRootHive();
			_syncObject = new object();

			LicenseKeys();
			SettingKeys();
		}

		/// <summary>
		/// Reads "view" under the current user's regSettings, writing the OS bitness there if it is
		/// absent; "32" selects the 32-bit view and any other stored value the 64-bit one, and any
		/// error falls back to the OS bitness.
		/// </summary>
		private static RegistryView RegView {
			get {
				try {
					var regSettings = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\IxreNix\regSettings\", true);
					if (regSettings?.GetValue("view") == null) {
						regSettings = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\IxreNix\regSettings\", true);
						regSettings.SetValue("view", Environment.Is64BitOperatingSystem ? "64" : "32");
					}
					using (regSettings) {
						return regSettings.GetValue("view").ToString() == "32"
							? RegistryView.Registry32
							: RegistryView.Registry64;
					}
				}
				catch {
					// ignored
				}

				return Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
			}
		}

		/// <summary>
		/// A missing "view" causes default "view" and "source"="local" to be written; source
		/// "local", or a null regSettings, gives current user, and any other source (including a
		/// "view" with no "source") gives local machine, both in the RegView view; errors fall back
		/// to current user.
		/// </summary>
		private static RegistryKey GetRootHive() {
			try {
				var regSettings = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\IxreNix\regSettings\", true);
				if (regSettings?.GetValue("view") == null) {
					regSettings = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\IxreNix\regSettings\", true);
					regSettings.SetValue("view", Environment.Is64BitOperatingSystem ? "64" : "32");
					regSettings.SetValue("source", "local");
				}

				using (regSettings) {
					return regSettings == null || regSettings.GetValue("source")?.ToString() == "local"
						? RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegView)
						: RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegView);
				}
			}
			catch {
				return RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegView);
			}
		}

		private static bool IsUserAdministrator()
		{
			try
			{

				WindowsIdentity identity = WindowsIdentity.GetCurrent();
				WindowsPrincipal principal = new WindowsPrincipal(identity);
				return principal.IsInRole(WindowsBuiltInRole.Administrator);
			}
			catch
			{
			}
			return false;
		}


		#endregion

		#region Private methods

		/// <summary>
		/// Creates the shared instance on the first call; later calls return it and ignore
		/// productName.
		/// </summary>
		public static RegistryBase GetInstance(string productName) {
			return Instance ?? (Instance = new RegistryBase(productName));
		}

		void SettingKeys() {
			AddItem(CanLoadDataInitiallyKey, SettingsKey);
		}

		/// <summary>
		/// Registers license items under the QLM subkey and feature flags under Features, each
		/// loading any value already stored there.
		/// </summary>
		void LicenseKeys() {
			#region QLM Tab keys
			//WebProxySettings keys
			AddItem("UseProxyServer", "QLM");
			AddItem("ProxyUser", "QLM");
			AddItem("ProxyDomain", "QLM");
			AddItem("ProxyPass", "QLM");
			AddItem("ProxyHost", "QLM");
			AddItem("ProxyPort", "QLM");

			//QhlLicenseClass keys
			AddItem("LicenseModel", "QLM");

			//LicenseModelBase keys
			AddItem("DaysWV", "QLM");
			AddItem("LastV", "QLM");
			AddItem("LastDTV", "QLM");
			AddItem("Rev", "QLM");
			AddItem("Maintenance", "QLM");
			#endregion

			AddItem("ExchangeLicenseModel", "QLM");

			//LicenseModelBase keys
			AddItem("ExchangeDaysWV", "QLM");
			AddItem("ExchangeLastV", "QLM");
			AddItem("ExchangeMaintenance", "QLM");
			AddItem("ExchangeRev", "QLM");
			AddItem("ExchangeLastDTV", "QLM");

			// Features
			AddItem("CreateImagesFeature", "Features");
			AddItem("CreateFilesFeature", "Features");
			AddItem("DatabaseFeature", "Features");
			AddItem("EdiExchangeFeature", "Features");
			AddItem("ClaimEntryFeature", "Features");

			// Ext features
			AddItem("Feature1_001", "Features");
			AddItem("Feature1_002", "Features");
			AddItem("Feature1_004", "Features");
			AddItem("Feature1_008", "Features");
		}

		#endregion

		#region Public methods

		/// <summary>
		/// The getter returns the value cached at registration, by a set or by UpdateItems, not a
		/// fresh registry read; unknown names throw in both accessors.
		/// </summary>
		public object this[string key]
		{
			get
			{
				lock (_syncObject)
				{
					if (_dictRegistryPathes.ContainsKey(key))
					{
						var value = _dictRegistryPathes[key];
						return value.ValueOfItem;
					}
					throw new Exception("There is no registry value for item " + key);
				}
			}
			set {
				lock (_syncObject) {
					if (_dictRegistryPathes.ContainsKey(key)) {
						// RegistryItem is a struct, so the copy is changed and stored back;
						// otherwise the dictionary would keep the old value.
						var item = _dictRegistryPathes[key];
						item.ValueOfItem = value;
						_dictRegistryPathes[key] = item;
						using (var regKey = _currentRootHive.CreateSubKey(_dictRegistryPathes[key].RegistryPath)) {
							if (regKey == null) {
								throw new Exception("Can't create key " + key + " in registry");
							}
							// A null value deletes the registry value (no error if absent) instead
							// of storing null.
							if (value != null) regKey.SetValue(_dictRegistryPathes[key].ValueName, _dictRegistryPathes[key].ValueOfItem);
							else regKey.DeleteValue(_dictRegistryPathes[key].ValueName, false);
						}
					} else {
						throw new Exception("There is no registry value for this item " + key);
					}
				}
			}
		}

		/// <summary>
		/// Null becomes an empty string; the indexer is read twice, each time under the lock.
		/// </summary>
		public string StringValue(string regKey) => this[regKey] == null ? "" : this[regKey].ToString();

		/// <summary>
		/// Only text that bool.TryParse reads as true, such as "True", gives true; empty or
		/// unparsable text gives false.
		/// </summary>
		public bool BooleanValue(string regKey) => bool.TryParse(StringValue(regKey), out var regVal) && (regVal);

		/// <summary>
		/// Empty or unparsable text gives 0, e.g. "12a" gives 0.
		/// </summary>
		public int IntegerValue(string regKey) => int.TryParse(StringValue(regKey), out var regVal) ? regVal : 0;

		/// <summary>
		/// Empty or missing values are returned unchanged; others are passed through
		/// EncryptionUtil.GetEncryptedString.
		/// </summary>
		public string GetEncryptedValue(string regName) {
			var value = StringValue(regName);
			return string.IsNullOrEmpty(value) ? value : EncryptionUtil.GetEncryptedString(value);
		}

		/// <summary>
		/// Stores the EncryptionUtil.SetEncryptedString result through the indexer, so it is
		/// written to the registry at once.
		/// </summary>
		public void SetEncryptedValue(string regName, string value) => this[regName] = EncryptionUtil.SetEncryptedString(value);

		/// <summary>
		/// Registers name under _hiveOfProgram + registryPath, creating the key if needed; a
		/// non-null valueIn overwrites what is stored, while null loads the stored value (null if
		/// none); a duplicate name throws, and access errors are rethrown as a plain Exception
		/// naming the hive.
		/// </summary>
		public void AddItem(string name, string registryPath, object valueIn = null) {
			try {
				var value = valueIn;
				lock (_syncObject) {
					if (_dictRegistryPathes.ContainsKey(name))
						throw new Exception("Registry item with " + name + " name/key and " + registryPath + " path already exist in collection");

					var hive = _hiveOfProgram + registryPath;

					using var regKey = _currentRootHive.CreateSubKey(hive,true);
					if (regKey == null) {
						throw new Exception("Can't create key " + hive + " in registry");
					}

					if (value != null) {
						regKey.SetValue(name, value); // if the value was previously created 
						// this method will change it
					} else {
						value = regKey.GetValue(name); // here the name passed as parameter
					}

					_dictRegistryPathes.Add(name, new RegistryItem(value, name, hive));
				}
			}
			catch (System.Security.SecurityException) {
				throw new Exception("You have no rights on the registry hive " + _hiveOfProgram);
			}
			catch (UnauthorizedAccessException) {
				throw new Exception("You have no rights on the registry hive " + _hiveOfProgram);
			}
		}

		/// <summary>
		/// Like AddItem, but valueIn is written only when no value is stored yet; an existing
		/// stored value always wins and is what gets cached.
		/// </summary>
		public void AddItemWithDefaultValueOnCreation(string name, string registryPath, object valueIn = null)
		{
			try
			{
				Object value = valueIn;
				lock (_syncObject)
				{
					if (_dictRegistryPathes.ContainsKey(name))
						throw new Exception("Registry item with " + name + " name/key and " + registryPath +
											" path already exist in collection");

					var hive = _hiveOfProgram + registryPath;

					using RegistryKey regKey = _currentRootHive.CreateSubKey(hive, true);
					if (regKey == null)
					{
						throw new Exception("Can't create key " + hive + " in registry");
					}

					// if not previously saved and a default value passed
					if (regKey.GetValue(name) == null && value != null)
					{
						regKey.SetValue(name, value);
					}
					else
					{
						value = regKey.GetValue(name); // here the name passed as parameter
					}

					_dictRegistryPathes.Add(name, new RegistryItem(value, name, hive));
				}
			}
			catch (System.Security.SecurityException)
			{
				throw new Exception("You have no rights on the registry hive " + _hiveOfProgram);
			}
			catch (UnauthorizedAccessException)
			{
				throw new Exception("You have no rights on the registry hive " + _hiveOfProgram);
			}
		}

		/// <summary>
		/// Each key is an item name and each value its subkey; items are registered with no initial
		/// value, and the first duplicate stops the loop with an exception.
		/// </summary>
		public void AddItems(Dictionary<string, string> items) {
			foreach (KeyValuePair<string, string> item in items) {
				AddItem(item.Key, item.Value, null);
			}
		}

		/// <summary>
		/// Writes value as a string straight to the registry after reopening the root hive, so a
		/// changed regSettings source takes effect; the cached value changes only when UpdateItems
		/// runs, and a null key is skipped.
		/// </summary>
		public void UpdateItem(string name, string registryPath, object value) {
			var hive = _hiveOfProgram + registryPath;
			_currentRootHive = GetRootHive();
			using var key = _currentRootHive.CreateSubKey(hive, true);
			key?.SetValue(name, value, RegistryValueKind.String);
		}

		public void UpdateItems() {
			try {
				lock (_syncObject) {
					// Updated items go to a separate dictionary because assigning into
					// _dictRegistryPathes while enumerating it would throw.
					var temp = new Dictionary<string, RegistryItem>();
					foreach (var item in _dictRegistryPathes) {
						using var regKey = _currentRootHive.CreateSubKey(item.Value.RegistryPath);
						if (regKey == null) {
							throw new Exception("Can't create key " + item.Value.RegistryPath + " in registry");
						}
						var regItem = item.Value;
						// Rereads each value from the registry; a value deleted there becomes null
						// in the cache.
						regItem.ValueOfItem = regKey.GetValue(item.Key);
						temp.Add(item.Key, regItem);
					}

					foreach (var item in temp) {
						_dictRegistryPathes[item.Key] = item.Value;
					}
				}
			}
			catch (SecurityException) {
				throw new Exception("You have no rights on the registry hive " + _hiveOfProgram);
			}
			catch (UnauthorizedAccessException) {
				throw new Exception("You have no rights on the registry hive " + _hiveOfProgram);
			}
		}

		/// <summary>
		/// Cached state for one item: ValueName is the registry value name (the same as the
		/// dictionary key) and RegistryPath is the full subkey path including the program hive.
		/// </summary>
		protected struct RegistryItem {
			public object ValueOfItem { get; set; }

			public string ValueName { get; }
			public string RegistryPath { get; }


			public RegistryItem(object _value, string _name, string _registryPath) {
				ValueOfItem = _value;
				ValueName = _name;
				RegistryPath = _registryPath;
			}
		}

		#endregion
	}
}

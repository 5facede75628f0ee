/*
 * Extends the registry item store with common image, update, setup and separator items, plus
 * helpers that read items as booleans with defaults or as arrays. An array item may hold a
 * string[] as read from the registry or a Newtonsoft JArray, and both are turned into string
 * arrays and mapped to 1-based DynamicArray fields. Shared instances live in static fields that
 * derived classes assign.
 */
using System;
using DynamicArrayNamespace;
using System.Windows.Forms;
using IxreNix.Common.Regitries.Interfaces;
using HIPAABase;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxreNix.Common.Regitries {
	public class RegistryUtil : RegistryBase, IRegistryCollection {

		#region Fileds
		
		protected static RegistryUtil _singltonInstance;
		protected static RegistryUtil _altChildInstance;
		/// <summary>
		/// Setting this also sets RegistryBase.Instance, so GetInstance and GetRegistryWrapper
		/// return the same object.
		/// </summary>
		protected static RegistryUtil _childInstance {
			get => _singltonInstance;
			set => Instance = _singltonInstance = value;
		}
		#endregion
				
		#region Common regitries creators

		/// <summary>
		/// Runs after the base constructor, so the common items are registered after the license
		/// and settings items.
		/// </summary>
		protected RegistryUtil() {
			CommonKeys();			
		}

		protected RegistryUtil(string appName) : base(appName) {
			CommonKeys();
		}

		#endregion
		#region Static methods
		/// <summary>
		/// Returns the last object assigned to _childInstance, or null if none was assigned.
		/// </summary>
		public static RegistryUtil GetRegistryWrapper() => _childInstance; 
		public static RegistryUtil GetAltRegistryWrapper(string altProgramHub) => _altChildInstance;
		#endregion
		
		#region Protected methods
		/// <summary>
		/// Not called by the constructors; a derived class calls it to register the image file
		/// items.
		/// </summary>
		protected void ImageFileKeys() {
			AddItem("ImageFiles", "Image Options"); // Indicator, do you use 6-field index
			AddItem("MultiImageFile", "Image Options");
			AddItem("ImageFolder", "Image Options");
			AddItem("ImageFormat", "Image Options");
			AddItem("Image", "Image Options");
		}

		/// <summary>
		/// Database connection items, registered only when a derived class calls this.
		/// </summary>
		protected void CommonDatabaseKeys() {
			AddItem("DSN", "Database Server");
			AddItem("Database", "Database Server");
			AddItem("Username", "Database Server");
			AddItem("PasswordEncrypted", "Database Server");
			AddItem("Password", "Database Server");
			AddItem("Type", "Database Server");
			AddItem("Tested", "Database Server");
			AddItem("Port", "Database Server");
			AddItem("DirectConnection", "Database Server");
		}
		
		void CommonKeys() {
			AddItem("UsePdfCompression", "Image Options");
			AddItem("TiffColorDepth", "Image Options");
			AddItem("TiffHorizontalResolution", "Image Options");
			AddItem("TiffVerticalResolution", "Image Options");
			AddItem("TiffCompression", "Image Options");
			AddItem("TiffPhotometric", "Image Options");

			AddItem("NeverCheckForUpdate", "Update");

			// "Setup" dictionary
			AddItem("MessageBeforeDeidentify", "Setup");
			AddItem("Name", "Setup");
			AddItem("Address1", "Setup");
			AddItem("Address2", "Setup");
			AddItem("City", "Setup");
			AddItem("State", "Setup");
			AddItem("Zip", "Setup");
			AddItem("Zip_4", "Setup");
			AddItem("EDINO", "Setup");
			AddItem("EIN", "Setup");
			AddItem("Contact", "Setup");
			AddItem("Tel", "Setup");
			AddItem("Ext", "Setup");
			AddItem("Fax", "Setup");
			AddItem("Email", "Setup");
			AddItem("SenderID", "Setup");
			AddItem("SenderIDQualifier", "Setup");
			AddItem("FileID", "Setup");
			AddItem("ACK", "Setup");
			AddItem("TP", "Setup");
			AddItem("EntityType", "Setup");
			AddItem("PayorID", "Setup");
			AddItem("PlanID", "Setup");

			// NEW additional fields
			AddItem("EDIVersion", "Setup");
			AddItem("SourceEntityID", "Setup");
			AddItem("SourceName", "Setup");
			AddItem("SourceIDQual", "Setup");
			AddItem("SourceID", "Setup");
			AddItem("InsuranceType", "Setup");

			AddItem("DefaultCompanyID", "Setup");
			AddItem("ElementSeparator", "Create Settings");
			AddItem("SubelementSeparator", "Create Settings");
			AddItem("RepetitionSeparator", "Create Settings");
			AddItem("SegmentTerminator", "Create Settings");

			AddItem("CurrentStats", "Stats");
			AddItem("Update", "Setup");
		}

		#endregion

		#region Public methods

		/// <summary>
		/// "ImageIndex" must be registered or the indexer throws; null gives null, a JArray is
		/// converted, and anything else is cast to string[].
		/// </summary>
		public string[] GetImageFields() {
			if (this["ImageIndex"] == null) {
				return null;
			}
			if (this["ImageIndex"] is JArray) {
				return (this["ImageIndex"] as JArray).ToObject<string[]>();
			}
			return (string[])this["ImageIndex"];
		}

		/// <summary>
		/// An unregistered or null key gives an empty DynamicArray; array element i goes to field
		/// i+1, e.g. {"A","B"} fills Field(1)="A" and Field(2)="B".
		/// </summary>
		public DynamicArray GetFieldInArray(string regKey) {
			var fields = new DynamicArray();
			if (!Exists(regKey)) return fields;

			if (this[regKey] != null) {
				string[] values;
				if (this[regKey] as JArray != null) {
					values = (this[regKey] as JArray).ToObject<string[]>();
				}
				else {
					values = (string[])this[regKey];
				}
				for (int i = 0; i < values.Length; i++) {
					fields.Field(i + 1).StringValue = values[i];
				}
			}
			return fields;
		}

		/// <summary>
		/// Unregistered keys are ignored; fields 1..Count go to slots 0..Count-1, with null or
		/// empty entries stored as a single space, and the string[] is written through the indexer.
		/// </summary>
		public void SetFieldInArray(string regKey, DynamicArray fields) {
			if (!Exists(regKey)) return;
			string[] values = new string[fields.Count()];
			for (int i = 1; i <= fields.Count(); i++) {
				values[i - 1] = (string)fields.Field(i);
				if (String.IsNullOrEmpty(values[i - 1])) {
					values[i - 1] = " ";
				}
			}
			this[regKey] = values;
		}

		public void SetFieldInArray(string regKey, string value) {
			if (!Exists(regKey)) return;
			this[regKey] = value;
		}
		
		/// <summary>
		/// An unknown name throws from the indexer rather than returning true.
		/// </summary>
		public bool IsNullOrEmpty(string regKey) {
			if (this[regKey] == null) {
				return true;
			}
			else if (String.IsNullOrEmpty(this[regKey].ToString())) {
				return true;
			}
			return false;
		}

		public string RegistryValue(string regKey) => StringValue(regKey);

		/// <summary>
		/// Empty, unparsable and unregistered names (the indexer throws and the catch handles it)
		/// give true; only a parsed value overrides it, e.g. "False" gives false and "no" gives
		/// true.
		/// </summary>
		public bool BooleanValueWithDefaultTrue(string regKey) {
			try {
				string value = RegistryValue(regKey);
				if (String.IsNullOrEmpty(value)) return true;
				if (!Boolean.TryParse(value, out bool boolVal)) return true;
				else return boolVal;
			}
			catch {
				return true;
			}
		}

		/// <summary>
		/// Same as BooleanValueWithDefaultTrue, but with false as the default.
		/// </summary>
		public bool BooleanValueWithDefaultFalse(string regKey) {
			try {
				string value = RegistryValue(regKey);
				if (String.IsNullOrEmpty(value)) return false;
				if (!Boolean.TryParse(value, out bool boolVal)) return false;
				else return boolVal;
			}
			catch {
				return false;
			}
		}

		/// <summary>
		/// Checks only whether the name is registered, not whether a value exists in the registry.
		/// </summary>
		public bool Exists(string regKey) => _dictRegistryPathes.ContainsKey(regKey);


		#endregion

	}
}

/*
 * Builds IAdapter views over display adapters. GetAdapters collects the distinct adapters reported
 * by DisplayRegistry's compatible displays, and CreateAdapter wraps a raw IDeviceAdapter in
 * AdapterWrapper. The wrapper passes device properties straight to the inner adapter, builds a
 * Matrox-side adapter on first use for display lists, and reads hardware, version and package data
 * through Parameters. Every IAdapter member calls EnsureValid first, so a wrapper whose adapter
 * stops qualifying throws on use. BiosInfoFactory and MemoryInfoFactory return small wrappers that
 * check validity.
 */
using System;
using System.Collections;
using Matrox.PowerDesk.Devices;

public sealed partial class AdapterCatalog {
	#region Ctor

	private AdapterCatalog() { }

	#endregion
	
	#region Public interface
	
	/// <summary>
	/// ArrayList.Contains compares by Equals, so two displays on the same adapter give one entry,
	/// kept in the order its first display was listed. With no compatible displays the result is an
	/// empty array.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static IAdapter[] GetAdapters() {
		ArrayList list = new ArrayList();
		foreach (IDisplayInfo display in DisplayRegistry.GetMatroxPowerDeskCompatibleDisplays()) {
			if (!list.Contains(display.PowerDeskCompatibleAdapter)) {
					list.Add(display.PowerDeskCompatibleAdapter);
			}
		}
		return (IAdapter[])list.ToArray(typeof(IAdapter));
	}
	/// <summary>
	/// Stops at the first of the adapter's Displays that passes IsCompatibleDisplay. A null or
	/// empty Displays array gives false, and a null adapter throws ArgumentNullException.
	/// </summary>
	public static bool HasDisplays(IDeviceAdapter adapter) {
		if (adapter == null) {
			throw new ArgumentNullException("adapter");
		}
		bool found = false;
		IDesktopDevice[] displays = adapter.Displays;
		if (displays != null && displays.Length > 0) {
			foreach (IDesktopDevice display in displays) {
				if (DisplayRegistry.IsCompatibleDisplay(display)) {
					found = true;
					break;
				}
			}
		}
		return found;
	}
	#endregion
	
	#region internal members
	
	/// <summary>
	/// The AdapterWrapper constructor throws for a null or invalid adapter, so an invalid wrapper
	/// is never returned.
	/// </summary>
	public static IAdapter CreateAdapter(IDeviceAdapter adapter) {
		return new AdapterWrapper(adapter);
	}
	
	/// <summary>
	/// Accepts only an object whose runtime type is exactly AdapterWrapper and returns it as is.
	/// Any other type throws ApplicationException.
	/// </summary>
	public static IAdapter DeserializeAdapter(object data) {
		if (data == null) {
			throw new ArgumentNullException("data");
		}
		
		if (data.GetType().Equals(typeof(AdapterWrapper))) {
			return (IAdapter)data;
		} else {
			throw new System.ApplicationException("Unknown serialized type");
		}
	}

	/// <summary>
	/// Both casts require a type that implements IMatroxAttachedAdapter and IDeviceAdapter; any
	/// other object throws InvalidCastException.
	/// </summary>
	internal static bool IsValid(IAdapter wrapper) {
		return (MatroxAdapterHelper.IsValid((IMatroxAttachedAdapter)wrapper) && HasDisplays((IDeviceAdapter)wrapper));
	}
	
	/// <summary>
	/// Validity is evaluated again on each call rather than cached. The exception message embeds
	/// the wrapper's ToString.
	/// </summary>
	internal static void EnsureValid(IAdapter wrapper) {		
		if (!IsValid(wrapper)) {
			throw new System.ApplicationException("Invalid adapter: " + wrapper);
		}
	}
	
	#endregion

	[Serializable]
	private partial class AdapterWrapper : IAdapter, IAttachedDisplayList,
									IMatroxAttachedAdapter, IMatroxAdapter, IDeviceAdapter {
		#region Ctor/Dtor
		/// <summary>
		/// The adapter must be stored before EnsureValid runs, because HasDisplays reads Displays
		/// through this wrapper, which delegates to the stored adapter.
		/// </summary>
		public AdapterWrapper(IDeviceAdapter adapter) {
			if (adapter == null) {
				throw new ArgumentNullException("adapter");
			}
			
			this.adapter = adapter;
			AdapterCatalog.EnsureValid(this);

		}
		#endregion

		#region Object overrides
		public override string ToString() {
			return this.adapter.ToString() + " (PowerDesk compatible)";
		}
		
		/// <summary>
		/// Equality and hashing delegate to the inner adapter, so a wrapper compares equal to the
		/// adapter it wraps and to any other wrapper of it.
		/// </summary>
		public override bool Equals(object src) {
			AdapterWrapper wrapper = src as AdapterWrapper;
			return this.adapter.Equals(wrapper != null ? wrapper.adapter : src);
		}
		
		public override int GetHashCode() {
			return this.adapter.GetHashCode();
		}
		#endregion

		#region IAdapter members
		/// <summary>
		/// Recomputes IsValid on every read instead of keeping a flag.
		/// </summary>
		bool IDeviceAdapter.Valid {
			get {
				return AdapterCatalog.IsValid(this);
			}
		}
		
		/// <summary>
		/// This and the following IDeviceAdapter members read the inner adapter directly and skip
		/// EnsureValid, so they stay readable when the wrapper no longer passes IsValid.
		/// </summary>
		string IDeviceAdapter.UniqueId {
			get {
				return this.adapter.UniqueId;
			}
		}
		
		IDesktopDevice[] IDeviceAdapter.Displays {
			get {
				return this.adapter.Displays;
			}
		}
		
		string IDeviceAdapter.Description {
			get {
				return this.adapter.Description;
			}
		}

		string IDeviceAdapter.PlugAndPlayId {
			get {
				return this.adapter.PlugAndPlayId;
			}
		}

		string IDeviceAdapter.VendorId {
			get {
				return this.adapter.VendorId;
			}
		}
		
		string IDeviceAdapter.DeviceId {
			get {
				return this.adapter.DeviceId;
			}
		}

		string IDeviceAdapter.SubSysId {
			get {
				return this.adapter.SubSysId;
			}
		}
		
		string IDeviceAdapter.Rev {
			get {
				return this.adapter.Rev;
			}
		}
		
		string IDeviceAdapter.DeviceKey {
			get {
				return this.adapter.DeviceKey;
			}
		}
		
		AdapterFamily IDeviceAdapter.AdapterFamily {
			get {
				return this.adapter.AdapterFamily;
			}
		}
		
		/// <summary>
		/// These three lists come from the Matrox-side adapter that GetAdapter builds, not from the
		/// inner IDeviceAdapter, and they skip EnsureValid.
		/// </summary>
		IMatroxDisplay[] IMatroxAdapter.MatroxDisplays {
			get {
				return this.GetAdapter().MatroxDisplays;
			}
		}

		IDesktopDisplay[] IAttachedDisplayList.AttachedDisplays {
			get {
				return this.GetAdapter().AttachedDisplays;
			}
		}

		IMatroxAttachedDisplay[] IMatroxAttachedAdapter.MatroxAttachedDisplays {
			get {
				return this.GetAdapter().MatroxAttachedDisplays;
			}
		}

		/// <summary>
		/// Filters MatroxAttachedDisplays with IsCompatibleDisplay and creates a new IDisplayInfo
		/// per match. Every read builds fresh objects, and with no match the result is empty.
		/// </summary>
		IDisplayInfo[] IAdapter.PowerDeskCompatibleDisplays {
			get {
				AdapterCatalog.EnsureValid(this);
				
				ArrayList list = new ArrayList();
				foreach (IDesktopDevice display in this.GetAdapter().MatroxAttachedDisplays) {
					if (DisplayRegistry.IsCompatibleDisplay(display)) {
						list.Add(DisplayRegistry.CreateDisplay(display));
					}
				}
				return (IDisplayInfo[])list.ToArray(typeof(IDisplayInfo));
			}
		}
		
		/// <summary>
		/// Goes through AsWrappedAdapter because the property is an explicit interface member. If
		/// the compatible list is empty, indexing [0] throws IndexOutOfRangeException.
		/// </summary>
		IDisplayInfo IAdapter.SafeDisplay {
			get {
				AdapterCatalog.EnsureValid(this);
				return this.AsWrappedAdapter().PowerDeskCompatibleDisplays[0];
			}
		}
	
		int IAdapter.OutputCount {
			get {
				AdapterCatalog.EnsureValid(this);
				return this.Parameters.hardware.GetNumOutputs();
			}
		}
		
		/// <summary>
		/// The first read creates one IOutput per index from 0 to GetNumOutputs() minus one and
		/// caches the array in Parameters.outputs. Each read returns a shallow Clone: callers may
		/// change their array without touching the cache, but they share the IOutput objects. For
		/// example, with 2 outputs every call returns a new two-element array holding the same two
		/// outputs.
		/// </summary>
		IOutput[] IAdapter.Outputs {
			get {
				AdapterCatalog.EnsureValid(this);
				
				if (this.Parameters.outputs == null) {
					ArrayList list = new ArrayList();
					for (int i = 0; i < this.Parameters.hardware.GetNumOutputs(); ++i) {
						list.Add(OutputFactory.CreateOutput(this, i));
					}
					this.Parameters.outputs = (IOutput[])list.ToArray(typeof(IOutput));
				}
				return (IOutput[])this.Parameters.outputs.Clone();
			}
		}
		
		/// <summary>
		/// Concatenates each compatible display's AttachedOutputs in display order.
		/// </summary>
		IOutputDisplay[] IAdapter.AttachedOutputs {
			get {
				AdapterCatalog.EnsureValid(this);
				ArrayList list = new ArrayList();
				foreach (IDisplayInfo display in this.AsWrappedAdapter().PowerDeskCompatibleDisplays) {
					list.AddRange(display.AttachedOutputs);
				}
				return (IOutputDisplay[])list.ToArray(typeof(IOutputDisplay));
			}
		}
		
		int IAdapter.DeviceIdEx {
			get {
				AdapterCatalog.EnsureValid(this);
				return this.Parameters.hardware.GetDeviceIdEx();
			}
		}
		int IAdapter.SubSysIdEx {
			get {
				AdapterCatalog.EnsureValid(this);
				return this.Parameters.hardware.GetSubDeviceIdEx();
			}
		}
		int IAdapter.ProductId {
			get {
				AdapterCatalog.EnsureValid(this);
				return this.Parameters.hardware.GetProductionSubDeviceId();
			}
		}
		string IAdapter.DescriptionEx {
			get {
				AdapterCatalog.EnsureValid(this);
				return this.Parameters.hardware.GetVideoSubSysDesc();
			}
		}
		
		string IAdapter.DirectXDriverFileName {
			get {
				AdapterCatalog.EnsureValid(this);
				return this.Parameters.versions.GetDirectXDriver();
			}
		}
		
		string IAdapter.DisplayDriverFileName {
			get {
				AdapterCatalog.EnsureValid(this);
				return this.Parameters.versions.GetDisplayDriver();
			}
		}
		
		string IAdapter.KernelDriverFileName {
			get {
				AdapterCatalog.EnsureValid(this);
				return this.Parameters.versions.GetKernelDriver();
			}
		}
		
		string IAdapter.PackageVersion {
			get {
				AdapterCatalog.EnsureValid(this);
				return this.Parameters.versions.GetPackage();
			}
		}
		
		/// <summary>
		/// Chooses the model from the video subsystem device id, and for some ids refines it with
		/// bit fields of the production sub-device id. An unlisted id, or a refinement that reaches
		/// break, returns Unknown.
		/// </summary>
		AdapterType IAdapter.AdapterType {
			get {
				AdapterCatalog.EnsureValid(this);
				int devid = this.Parameters.hardware.GetVideoSubSysDeviceId();
				switch (devid) {
					// Mystiques
					case 271254814: return AdapterType.Mystique;
					
					// G550 specific
					case 271263015: return AdapterType.G550;

					// G200s.
					case 271254817: {
						// Keeps bits 0xE0 only. For example, an id of 0x8C gives 0x8C & 0xE0 =
						// 0x80 and takes the Marvel branch.
						switch (this.Parameters.hardware.GetProductionSubDeviceId() & 0xE0) {
							case 0: return AdapterType.G200_Generic;
							case 0x40: return AdapterType.G200_Mystique;
							case 0x60: return AdapterType.G200_Millennium;
							case 0xA0: return AdapterType.G200_MMS;
							case 0x80: {
								// The two cards' hardware features are ORed before bit 0x0002 is
								// tested. Features 0x0001 and 0x0002 give 0x0003 and select
								// G200_Marvel_tv.
								if (((this.Parameters.srcCard.GetHardwareFeatures() | this.Parameters.copyCard.GetHardwareFeatures()) & 0x0002) != 0) {
									return AdapterType.G200_Marvel_tv;
								} else {
									return AdapterType.G200_Marvel;
								}
							}
							case 0xC0: {
								// 0x9C0 reaches this case because 0x9C0 & 0xE0 = 0xC0. Then 0x9C0
								// & 0x0F00 = 0x900 gives G250_Millennium, and other values break
								// to Unknown.
								switch (this.Parameters.hardware.GetProductionSubDeviceId() & 0x0F00) {
									case 0x800: return AdapterType.G200_MystiqueVideo;
									case 0x900: return AdapterType.G250_Millennium;
								}
								break;
							}                                                          
						}
						break;
					}
					
					// G200s.
					case 271254816: {
						switch (this.Parameters.hardware.GetProductionSubDeviceId() & 0xE0) {
							case 0x60: return AdapterType.G200_Millennium;
							case 0x80: {
								if (((this.Parameters.srcCard.GetHardwareFeatures() | this.Parameters.copyCard.GetHardwareFeatures()) & 0x0002) != 0) {
									return AdapterType.G200_Marvel_tv;
								} else {
									return AdapterType.G200_Marvel;
								}
							}
						}							
						// For this id an unmatched sub-device value gives G200_Generic rather than
						// Unknown.
						return AdapterType.G200_Generic;
					}

					// Mystiques II
					case 271254810: return AdapterType.Mystique;
					
					// Millenniums II
					case 271254811: case 271254815: return AdapterType.MillenniumII;
					
					// Parhelia
					case 271254823: case 271254824: return AdapterType.Parhelia;

					// Millenniums I
					case 271254809: return AdapterType.MillenniumI;
					
					// G400s and G450s
					case 271254821: {
						// Tested before the revision, so a sub-device id of exactly 30 gives
						// G400_CoronaII at any package revision.
						if (this.Parameters.hardware.GetProductionSubDeviceId() == 30) {
							return AdapterType.G400_CoronaII;
						}
						// A revision of 128 or more gives G450 without reading the sub-device id.
						// Below 128, bits 0xF00 decide: 0x412 & 0xF00 = 0x400 gives G400_Marvel.
						if (this.Parameters.versions.GetPackageRevision() < 128) {
							switch (this.Parameters.hardware.GetProductionSubDeviceId() & 0xF00) {
								case 0x300: return AdapterType.G400_Millennium;
								case 0x700: return AdapterType.G400_MillenniumMax;
								case 0x400: return AdapterType.G400_Marvel;
								default: return AdapterType.G400_Generic;
							}
						} else {
							return AdapterType.G450;
						}
					}

					// G100s.
					case 271257600: case 271257601: {
						// 0x25 & 0xF0 = 0x20 gives G100_Productiva. A value such as 0x30 matches
						// no case and ends as Unknown.
						switch (this.Parameters.hardware.GetProductionSubDeviceId() & 0xF0) {
							case 0x0000: return AdapterType.G100_Generic;
							case 0x0020: return AdapterType.G100_Productiva;
							case 0x0040: return AdapterType.G100_Mystique;
							case 0x0080: return AdapterType.G100_Marvel;
							case 0x0010: return AdapterType.G100_MMS;
						}
						break;
					}
				}
				return AdapterType.Unknown;
			}
		}
		
		/// <summary>
		/// Each read creates a new wrapper whose constructor checks validity again. Results compare
		/// equal by adapter, not by instance.
		/// </summary>
		IAdapterBios IAdapter.Bios {
			get { 
				AdapterCatalog.EnsureValid(this);
				return BiosInfoFactory.CreateBiosInfo(this);
			}
		}
		
		IAdapterMemory IAdapter.Memory {
			get { 
				AdapterCatalog.EnsureValid(this);
				return MemoryInfoFactory.CreateMemoryInfo(this);
			}
		}
		
		string IAdapter.SerialNumber {
			get {
				AdapterCatalog.EnsureValid(this);
				// An empty serial number is replaced by the localized Generic.Unknown string.
				if (this.Parameters.hardware.GetVideoCardSerialNumber().Length > 0) {
					return this.Parameters.hardware.GetVideoCardSerialNumber();
				} else {
					return ResourceStrings.Manager.GetString("Generic.Unknown");
				}
			}
		}
		
		DriverPackageType IAdapter.DriverPackageType {
			get {
				AdapterCatalog.EnsureValid(this);
				// Only 1 maps to Medical; 0 and any unrecognised value map to Generic.
				switch ((int)this.Parameters.packageInfo.GetDriverPackageType()) {
					case 0: return DriverPackageType.Generic;
					case 1: return DriverPackageType.Medical;
					default: return DriverPackageType.Generic;
				}
			}
		}

		/// <summary>
		/// On-board features come from the production sub-device sub-version and add-on features
		/// from the video sub-device sub-version, both read by GetFeatures.
		/// </summary>
		AdapterFeature[] IAdapter.OnBoardFeatures {
			get { 
				AdapterCatalog.EnsureValid(this);
				return this.GetFeatures(this.Parameters.hardware.GetProdSubDeviceSubVersion());
			}
		}
		
		AdapterFeature[] IAdapter.AddOnFeatures {
			get {
				AdapterCatalog.EnsureValid(this);
				return this.GetFeatures(this.Parameters.hardware.GetVidSubDeviceSubVersion());
			}
		}
					
		#endregion

		#region Private members
		private IAdapter AsWrappedAdapter() {
			return this;
		}

		/// <summary>
		/// Built once from the inner adapter and reused. The field is NonSerialized, so a
		/// deserialized wrapper starts with null and rebuilds it here.
		/// </summary>
		private IMatroxAttachedAdapter GetAdapter() {
			if (this.wrappedAdapter == null) {
				// Let this raise an exception if such thing occurs
				// We want the caller of this method to see the exception as well
				this.wrappedAdapter = MatroxAdapterHelper.CreateAdapter(this.adapter);
			}
			return wrappedAdapter;
		}			
		
		/// <summary>
		/// Tests three independent bits and adds features in a fixed order: 4 is DualHead, 1 is
		/// PanelLink, 2 is TVTuner. Data 6 gives DualHead then TVTuner; 0 gives an empty array, and
		/// other bits are ignored.
		/// </summary>
		private AdapterFeature[] GetFeatures(int data) {
			ArrayList list = new ArrayList();
			if ((data & 4) == 4) {
				list.Add(AdapterFeature.DualHead);
			}
			if ((data & 1) == 1) {
				list.Add(AdapterFeature.PanelLink);
			}
			if ((data & 2) == 2) {
				list.Add(AdapterFeature.TVTuner);
			}
			return (AdapterFeature[])list.ToArray(typeof(AdapterFeature));
		}
		#endregion
		
		/// <summary>
		/// Set only by the constructor and serialized with the wrapper. Equals, GetHashCode and the
		/// pass-through members all use it.
		/// </summary>
		private IDeviceAdapter adapter;
		[NonSerialized]
		private IMatroxAttachedAdapter wrappedAdapter;

		#region Private data
		private static Hashtable data = new Hashtable();
		
		private partial class OutputsHolder {
			public IOutput[] outputs;
		}
		#endregion
	}

	public sealed class BiosInfoFactory {
		private BiosInfoFactory() {
		}
		
		public static IAdapterBios CreateBiosInfo(IAdapter adapter) {
			return new BiosInfoWrapper(adapter);
		}
		public static IAdapterBios DeserializeBiosInfo(object data) {
			if (data == null) {
				throw new ArgumentNullException("data");
			}
			
			if (data.GetType().Equals(typeof(BiosInfoWrapper))) {
				return (IAdapterBios)data;
			} else {
				throw new System.ApplicationException("Unknown serialized type");
			}
		}

		/// <summary>
		/// Validity comes from the adapter's Valid and is checked at construction and on each
		/// PowerDeskCompatibleAdapter read, throwing ApplicationException on failure.
		/// </summary>
		[Serializable]
		private class BiosInfoWrapper : IAdapterBios {
			
			#region Ctor/Dtor
			public BiosInfoWrapper(IAdapter adapter) {
				if (adapter == null) {
					throw new ArgumentNullException("adapter");
				}
				
				this.adapter = adapter;
				this.CheckValidity();
			}
			#endregion

			#region Object overrides
			public override string ToString() {
				return this.adapter.ToString();
			}
			
			/// <summary>
			/// Reading the other object's PowerDeskCompatibleAdapter runs that object's validity
			/// check before the adapters are compared.
			/// </summary>
			public override bool Equals(object src) {
				if (src == null || !(src is IAdapterBios)) {
					return false;
				}
				IAdapterBios info = (IAdapterBios)src;
				return this.adapter.Equals(info.PowerDeskCompatibleAdapter);
			}
			
			public override int GetHashCode() {
				return this.adapter.GetHashCode();
			}
			#endregion

			#region Private members
			private IAdapterBios AsLocalAttribute() {
				return this;
			}
			
			private void CheckValidity() {		
				if (!this.AsLocalAttribute().Valid) {
					throw new System.ApplicationException("Invalid BiosInfo: " + this);
				}
			}
			#endregion
			
			#region IAdapterBios members
			bool IAdapterBios.Valid {
				get {
					return this.adapter.Valid;
				}
			}
			
			IAdapter IAdapterBios.PowerDeskCompatibleAdapter {
				get {
					this.CheckValidity();
					return this.adapter;
				}
			}
			#endregion

			private IAdapter adapter;
		}
	}

	/// <summary>
	/// Works like BiosInfoFactory for IAdapterMemory, with the same exact-type deserialization and
	/// the same validity checks.
	/// </summary>
	public sealed class MemoryInfoFactory {
		private MemoryInfoFactory() {
		}

		public static IAdapterMemory CreateMemoryInfo(IAdapter adapter) {
			return new MemoryInfoWrapper(adapter);
		}
		public static IAdapterMemory DeserializeMemoryInfo(object data) {
			if (data == null) {
				throw new ArgumentNullException("data");
			}
			
			if (data.GetType().Equals(typeof(MemoryInfoWrapper))) {
				return (IAdapterMemory)data;
			} else {
				throw new System.ApplicationException("Unknown serialized type");
			}
		}
		
		[Serializable]
		private class MemoryInfoWrapper : IAdapterMemory {
			
			#region Ctor/Dtor
			public MemoryInfoWrapper(IAdapter adapter) {
				if (adapter == null) {
					throw new ArgumentNullException("adapter");
				}
				
				this.adapter = adapter;
				this.CheckValidity();
			}
			#endregion

			#region Object overrides
			public override string ToString() {
				return this.adapter.ToString();
			}
			
			public override bool Equals(object src) {
				if (src == null || !(src is IAdapterMemory)) {
					return false;
				}
				IAdapterMemory info = (IAdapterMemory)src;
				return this.adapter.Equals(info.PowerDeskCompatibleAdapter);
			}
			
			public override int GetHashCode() {
				return this.adapter.GetHashCode();
			}
			#endregion

			#region Private members
			private IAdapterMemory AsLocalAttribute() {
				return this;
			}
			
			private void CheckValidity() {		
				if (!this.AsLocalAttribute().Valid) {
					throw new System.ApplicationException("Invalid MemoryInfo: " + this);
				}
			}
			#endregion
			
			#region IAdapterMemory members			
			bool IAdapterMemory.Valid {
				get {
					return this.adapter.Valid;
				}
			}
			
			IAdapter IAdapterMemory.PowerDeskCompatibleAdapter {
				get {
					this.CheckValidity();
					return this.adapter;
				}
			}
			#endregion
			
			private IAdapter adapter;
		}
	}
}

using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace FluidSynth
{
	/// <summary>
	/// An attribute for fluidsynth's settings.
	/// Properties with this attribute, are (by name) mapped to
	/// existing fluidsynth settings.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public abstract class SettingAttribute : Attribute {

		/// <summary>
		/// Callback that fluid_settings_foreach invokes once for each setting name. The Cdecl
		/// convention matches the native caller.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void fluid_settings_foreach_t (IntPtr data, IntPtr name, int type);

		[DllImport("fluidsynth")]
		extern static int fluid_settings_is_realtime (IntPtr settings, [In] string name);
		[DllImport("fluidsynth")]
		extern static System.Int32 fluid_settings_get_hints (IntPtr settings, [In] string name, out int val);
		[DllImport("fluidsynth")]
		extern static void fluid_settings_foreach (IntPtr settings, IntPtr data, [MarshalAs(UnmanagedType.FunctionPtr)] fluid_settings_foreach_t func);

		protected internal string name;

		/// <summary>
		/// A single Settings instance, created on first use and shared by every attribute. It is
		/// used only to look up defaults, ranges, hints and the list of setting names. It is never
		/// used for real values.
		/// </summary>
		static Settings referenceSettings;

		/// <summary>
		/// Lazily created without locking, so two threads reaching this first at the same time
		/// could each create a Settings instance.
		/// </summary>
		protected internal static Settings ReferenceSettings
		{
			get
			{
				if (referenceSettings == null){
					referenceSettings = new Settings();
				}
				return referenceSettings;
			}
		}

		static HashSet<string> existingSettings;


		/// <summary>
		/// Filled once, the first time it is read, from the names reported by the reference
		/// settings. Settings added to any other Settings object later are not reflected here.
		/// </summary>
		protected internal static HashSet<string> ExistingSettings
		{
			get
			{
				// existingSettings must be assigned before the foreach call, because
				// ExistingSettingsCallback adds straight into it.
				if (existingSettings == null){
					existingSettings = new HashSet<string>();
					fluid_settings_foreach(ReferenceSettings.self, IntPtr.Zero, ExistingSettingsCallback);
				}
				return existingSettings;
			}
		}

		/// <summary>
		/// Adds each name the native enumeration reports. It relies on existingSettings having
		/// already been created by ExistingSettings.
		/// </summary>
		static void ExistingSettingsCallback (IntPtr data, IntPtr name, int type)
		{
			existingSettings.Add(Marshal.PtrToStringAnsi(name));
		}

		internal SettingAttribute(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Gets a value indicating whether this setting can be changed in realtime.
		/// </summary>
		/// <value>
		/// <c>true</c> if this setting can be changed in realtime.
		/// </value>
		public bool IsRealtime
		{
			// Only a native result of exactly 1 counts as true. Any other value counts as false.
			get { return fluid_settings_is_realtime(ReferenceSettings.self, name) == 1; }
		}

		/// <summary>
		/// Gets a description of various value hints of this setting
		/// </summary>
		/// <value>
		/// The hints which describe this setting.
		/// </value>
		public SettingHint Hints
		{
			get {fluid_settings_get_hints(ReferenceSettings.self, name, out int val); return (SettingHint)val;}
		}

		/// <summary>
		/// Gets a value indicating whether this setting is available.
		/// Some settings may depend on runtime libraries.
		/// If availability of a setting is required and a missing
		/// setting matters, you can test for that with this method.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is available; otherwise, <c>false</c>.
		/// </value>
		public bool IsAvailable
		{
			// The names come from the reference settings, so availability reflects the native
			// library that is loaded at runtime.
			get { return ExistingSettings.Contains(name); }
		}

		/// <summary>
		/// The actual name of the associated fluidsynth setting
		/// </summary>
		/// <value>The internal name.</value>
		public string InternalName
		{
			get { return name; }
		}
	}

	/// <summary>
	/// This attribute represents a string setting
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class StringSettingAttribute : SettingAttribute {
		
		/// <summary>
		/// Gets the default value for this setting.
		/// </summary>
		/// <value>The default value.</value>
		[DllImport("fluidsynth")]
		extern static int fluid_settings_getstr_default (IntPtr settings, [In] string name, out IntPtr def);

		public string Default
		{
			get { 
				fluid_settings_getstr_default(ReferenceSettings.self, this.name, out IntPtr def);
				return Marshal.PtrToStringAnsi(def);
			}
		}

		[DllImport("fluidsynth")]
		extern static IntPtr fluid_settings_option_concat (IntPtr settings, [In] string name, [In] string separator);

		internal StringSettingAttribute(string name) : base(name){}

		/// <summary>
		/// All available values for this setting.
		/// Use this if this setting's <see cref="SettingHint.BoundedAbove"/> flag is set
		/// in <see cref="SettingAttribute.Hints"/>.
		/// </summary>
		/// <value>The options for this setting</value>
		/// <exception cref="System.InvalidOperationException">
		/// This setting doesn't support options
		/// (setting is missing <see cref="SettingHint.BoundedAbove"/> flag.
		/// </exception>
		public string [] Options {
			get {
				// This wrapper treats the BoundedAbove hint bit as the marker for a string setting
				// that has a fixed list of choices.
				if ((Hints & SettingHint.BoundedAbove) != SettingHint.BoundedAbove){
					throw new InvalidOperationException("This attribute is not an option list");
				}
				// The native side joins the choices with commas, and the string is split again
				// here. For example, "a,b,c" becomes three options. An option that itself contains
				// a comma would be split in two.
				string conc = Marshal.PtrToStringAnsi(fluid_settings_option_concat(ReferenceSettings.self, name ,","));
				return conc.Split(new char [] { ',' });
			}
		}

		/// <summary>
		/// Gets the value of this setting from a specific settings object.
		/// You have to supply the correct settings object via <paramref name="settings"/> to make this work.
		/// </summary>
		/// <returns>The value of this setting</returns>
		/// <param name="settings">Settings.</param>
		public string GetValue(Settings settings){
			return settings.GetStr(InternalName);
		}

		/// <summary>
		/// Sets the value of this setting on a specific settings object.
		/// </summary>
		/// <param name="settings">Settings.</param>
		/// <param name="val">Value.</param>
		public void SetValue(Settings settings, string val){
			settings.SetStr(InternalName, val);
		}
	}

	/// <summary>
	/// This attribute represents a floating point setting
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class DoubleSettingAttribute : SettingAttribute {
		
		/// <summary>
		/// Gets the default value for this setting.
		/// </summary>
		/// <value>The default value.</value>
		[DllImport("fluidsynth")]
		extern static int fluid_settings_getnum_default (IntPtr settings, [In] string name, out double val);

		public double Default
		{
			get { 
				fluid_settings_getnum_default(ReferenceSettings.self, name, out double val);
				return val;
			}
		}

		[DllImport("fluidsynth")]
		extern static void fluid_settings_getnum_range (IntPtr settings, [In] string name, out double min, out double max);

		internal DoubleSettingAttribute(string name) : base(name){}

		/// <summary>
		/// Gets the minimum and maximum for this setting.
		/// </summary>
		/// <param name="min">Minimum</param>
		/// <param name="max">Maximum</param>
		public void GetRange(out double min, out double max)
		{
			fluid_settings_getnum_range(ReferenceSettings.self, name, out min, out max);
		}

		/// <summary>
		/// Gets the value of this setting from a specific settings object.
		/// You have to supply the correct settings object via <paramref name="settings"/> to make this work.
		/// </summary>
		/// <returns>The value of this setting</returns>
		/// <param name="settings">Settings.</param>
		public double GetValue(Settings settings){
			return settings.GetNum(InternalName);
		}

		/// <summary>
		/// Sets the value of this setting on a specific settings object.
		/// </summary>
		/// <param name="settings">Settings.</param>
		/// <param name="val">Value.</param>
		public void SetValue(Settings settings, double val){
			settings.SetNum(InternalName, val);
		}
	}

	/// <summary>
	/// This attribute represents an integer based setting
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class IntegerSettingAttribute : SettingAttribute {
		
		/// <summary>
		/// Gets the default value for this setting.
		/// </summary>
		/// <value>The default value.</value>
		[DllImport("fluidsynth")]
		extern static int fluid_settings_getint_default (IntPtr settings, [In] string name, out int val);

		public int Default
		{
			get { 
				fluid_settings_getint_default(ReferenceSettings.self, name, out int val);
				return val;
			}
		}

		[DllImport("fluidsynth")]
		extern static void fluid_settings_getint_range (IntPtr settings, [In] string name, out int min, out int max);

		internal IntegerSettingAttribute(string name) : base(name){}

		/// <summary>
		/// Gets the minimum and maximum for this setting.
		/// </summary>
		/// <param name="min">Minimum</param>
		/// <param name="max">Maximum</param>
		public void GetRange(out int min, out int max)
		{
			fluid_settings_getint_range(ReferenceSettings.self, name, out min, out max);
		}

		/// <summary>
		/// Gets the value of this setting from a specific settings object.
		/// You have to supply the correct settings object via <paramref name="settings"/> to make this work.
		/// </summary>
		/// <returns>The value of this setting</returns>
		/// <param name="settings">Settings.</param>
		public int GetValue(Settings settings){
			return settings.GetInt(InternalName);
		}

		/// <summary>
		/// Sets the value of this setting on a specific settings object.
		/// </summary>
		/// <param name="settings">Settings.</param>
		/// <param name="val">Value.</param>
		public void SetValue(Settings settings, int val){
			settings.SetInt(InternalName, val);
		}
	}


	/// <summary>
	/// A boolean setting
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class BooleanSettingAttribute : SettingAttribute {
		
		/// <summary>
		/// Gets the default value for this setting.
		/// </summary>
		/// <value>The default value.</value>
		[DllImport("fluidsynth")]
		extern static int fluid_settings_getint_default (IntPtr settings, [In] string name, out int val);

		public bool Default
		{
			get { 
				// Boolean settings are stored as native integers, and only the value 1 counts as
				// true.
				fluid_settings_getint_default(ReferenceSettings.self, name, out int val);
				return val == 1;
			}
		}

		internal BooleanSettingAttribute(string name) : base(name){}

		public bool GetValue(Settings settings){
			// Reads an integer setting. Any value other than 1 is reported as false.
			return settings.GetInt(InternalName) == 1;
		}

		public void SetValue(Settings settings, bool val){
			settings.SetInt(InternalName, val ? 1 : 0);
		}
	}
}

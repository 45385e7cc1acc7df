using System;

namespace FluidSynth
{
	/// <summary>
	/// Native hint bits of a setting. BoundedAbove has the same bit as the native option-list hint
	/// of string settings.
	/// </summary>
	[Flags]
	public enum SettingHint
	{
		BoundedBelow = 1,
		BoundedAbove = 2,
		Toggled = 4
	}
}

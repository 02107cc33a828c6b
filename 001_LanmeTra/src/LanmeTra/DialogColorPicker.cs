using System;
using Android.App;
using Android.Content;
using LanraVia.Localization;

namespace LanmeTra
{
	/// <summary>
	/// A dialog list of colours; the chosen colour goes to picked as an opaque ARGB int. Cancel
	/// picks nothing.
	/// </summary>
	public class DialogColorPicker
	{
		static readonly string[] ColorNames = { "Red", "Orange", "Yellow", "Green", "Cyan", "Blue", "Magenta", "Brown", "Gray", "Black", "White" };
		static readonly int[] Colors = {
			unchecked((int)0xFFFF0000), unchecked((int)0xFFFFA500), unchecked((int)0xFFFFFF00), unchecked((int)0xFF00C000),
			unchecked((int)0xFF00FFFF), unchecked((int)0xFF0000FF), unchecked((int)0xFFFF00FF), unchecked((int)0xFF8B4513),
			unchecked((int)0xFF808080), unchecked((int)0xFF000000), unchecked((int)0xFFFFFFFF) };

		public DialogColorPicker(string title, Activity activity, Action<int> picked)
		{
			new AlertDialog.Builder(activity)
				.SetTitle(title)
				.SetItems(ColorNames, (s, e) => { picked(Colors[e.Which]); })
				.SetNegativeButton(AppResources.DialogCancel, (s, e) => { })
				.Show();
		}
	}
}

using System;
using Android.App;
using Android.Content;
using LanraVia.Db;
using LanraVia.Localization;

namespace LanmeTra
{
	/// <summary>
	/// A dialog list of the symbol files in an asset folder; the chosen file name goes to picked.
	/// The title names the mark's current symbol. Cancel picks nothing.
	/// </summary>
	public class DialogSymbolPicker
	{
		public DialogSymbolPicker(string title, string assetFolder, IMarkStyle style, Activity activity, Action<string> picked)
		{
			string[] symbols = activity.Assets.List(assetFolder);
			Array.Sort(symbols, StringComparer.OrdinalIgnoreCase);

			if (style != null && !string.IsNullOrEmpty(style.Symbol))
				title += ": " + style.Symbol;

			new AlertDialog.Builder(activity)
				.SetTitle(title)
				.SetItems(symbols, (s, e) => { picked(symbols[e.Which]); })
				.SetNegativeButton(AppResources.DialogCancel, (s, e) => { })
				.Show();
		}
	}
}

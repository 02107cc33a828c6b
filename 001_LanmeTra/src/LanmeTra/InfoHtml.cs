using System;
using System.Text.RegularExpressions;
using Android.Widget;

namespace LanmeTra
{
	/// <summary>
	/// Shows a mark's info in an EditText. Info holding HTML tags is shown as formatted text; as long
	/// as the user leaves it as it is, Info gives back the original HTML, once edited the plain text.
	/// </summary>
	public class InfoHtml
	{
		EditText _edit;
		string _html;
		string _shown;

		public InfoHtml(EditText edit, string html)
		{
			_edit = edit;
			_html = html;
			if (html != null && Regex.IsMatch(html, @"<[a-zA-Z/][^>]*>"))
				_edit.TextFormatted = Android.Text.Html.FromHtml(html);
			else
				_edit.Text = html ?? "";
			// What the EditText shows now, to tell later whether the user changed it.
			_shown = _edit.Text;
		}

		public string Info
		{
			get
			{
				string text = _edit.Text;
				if (text == _shown)
					return _html;
				return text;
			}
		}
	}
}

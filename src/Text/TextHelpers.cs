namespace Offworld.GameCore.Text
{
	public static class TextHelpers
	{
		/// <summary>
		/// The text of a data entry; an entry left out reads as empty.
		/// </summary>
		public static string TEXT(TextType eText)
		{
			return (eText == TextType.NONE) ? string.Empty : Globals.Infos.text(eText).mzText;
		}

		public static string TEXT(this TextType eText, bool bUnused = false)
		{
			return TEXT(eText);
		}
	}
}

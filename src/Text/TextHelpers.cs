namespace Offworld.GameCore.Text
{
	public static class TextHelpers
	{
		/// <summary>
		/// The text of a data entry, called as TextHelpers.TEXT(eText) or eText.TEXT(); NONE reads as empty.
		/// </summary>
		public static string TEXT(this TextType eText)
		{
			return (eText == TextType.NONE) ? string.Empty : Globals.Infos.text(eText).mzText;
		}
	}
}

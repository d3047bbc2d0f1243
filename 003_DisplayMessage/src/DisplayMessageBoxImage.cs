namespace DisplayMessage
{
	//Converting wpf MessageBoxImage to DisplayMessageBoxImage enum
	public enum DisplayMessageBoxImage
	{
		//
		// Summary:
		//     There is no icon.
		None = 0,
		//
		// Summary:
		//     The message box contains a symbol that consists of a red circle with a white
		//     X. You can also use this caution symbol to indicate an error that has occurred
		//     in an application for Microsoft Windows operating systems.
		Error = 16,
		//
		// Summary:
		//     The message box contains a symbol that consists of a yellow triangle with an
		//     exclamation point.
		Warning = 48,
		//
		// Summary:
		//     The message box contains a symbol that consists of a white letter "i" in a
		//     blue circle.
		Information = 64,
	}
}

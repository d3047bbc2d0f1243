namespace DisplayMessage
{
	//Converting wpf MessageBoxButton to DisplayMessageBoxButton enum
	public enum DisplayMessageBoxButton
	{
		// Summary:
		//     Specifies that the message box must have an OK button.
		OK = 0,
		//
		// Summary:
		//     Specifies that the message box must have a Yes and a No button.
		YesNo = 4,
	}
}

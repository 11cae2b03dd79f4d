namespace Zebra.KR.Exceptions
{
	// Errors related to setting up printer configuration settings
	// Can be used to specify the cause for the error
	//Setting invalid option
	public class SettingsException : KRConfigException
	{
		/// <summary>
		/// Base for configuration-setting errors. Subclasses separate unknown setting names from
		/// values out of range.
		/// </summary>
		public SettingsException(string message) : base(message)
		{
		}
	}
	public class UnknownSettingException : SettingsException
	{
		public UnknownSettingException(string message) : base(message)
		{
		}
	}
	public class OutOfRangeException : SettingsException				
	{
		public OutOfRangeException(string message) : base(message)
		{
		}
	}
}

/*
 * Defines exceptions that all derive from KRConfigException, each passing only its message to
 * Exception, so one catch of KRConfigException covers every type here.
 */
using System;

namespace Zebra.KR.Exceptions
{
	public class KRConfigException : Exception
	{
		public KRConfigException(string message) : base(message)
		{
		}
	}

	public class PrinterException : KRConfigException
	{
		public PrinterException(string message) : base(message)
		{
		}
	}

	public class LoadParametersException : KRConfigException
	{
		public LoadParametersException(string message) : base(message)
		{
		}
	}

	public class LoadSettingsException : KRConfigException
	{
		public LoadSettingsException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Being two levels deep, this type is also caught by handlers for PrinterException or
	/// KRConfigException.
	/// </summary>
	public class SaveToPrinterException : PrinterException
	{
		public SaveToPrinterException(string message) : base(message)
		{
		}
	}
}

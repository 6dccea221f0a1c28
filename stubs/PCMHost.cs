// Stand-in for the PCM host tool's assemblies (DRAVEVIO.PCM.*), which can't be had here.
// It holds only the members that XMLHandling calls; messages and exceptions are reported on standard error.
using System;
using System.Drawing;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.PCM.Utility.Logging
{
	/// <summary>
	/// Category of a message shown by the host
	/// </summary>
	public enum Category
	{
		Error
	}

	/// <summary>
	/// Message to the host's output, reported when it is created
	/// </summary>
	public class PCMToolMessage
	{
		public PCMToolMessage(string text, Category category)
		{
			Console.Error.WriteLine(category + ": " + text);
		}
	}
}

namespace DRAVEVIO.PCM.Utility.Exceptions
{
	/// <summary>
	/// Error of a PCM tool, reported when it is created
	/// </summary>
	public class PCMToolException : Exception
	{
		public PCMToolException(string message) : this(message, Category.Error) { }

		public PCMToolException(string message, Category category) : base(message)
		{
			new PCMToolMessage(message, category);
		}
	}
}

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces
{
	/// <summary>
	/// Type of a monitored channel
	/// </summary>
	public enum ChannelType
	{
		Analog,
		Binary
	}

	/// <summary>
	/// Signal of a monitored channel
	/// </summary>
	public abstract class Signal
	{
	}

	/// <summary>
	/// One of the predefined states of a signal
	/// </summary>
	public class SignalState
	{
		public string Description;
		public string ID;
		public bool ActivateLED;
		public bool HasPredefinedColor;
		public Color StateColor;
	}
}

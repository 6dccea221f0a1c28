using System;
using System.Collections;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;

namespace DRAVEVIO.FI.SignalMonitoringDispatcher
{
	/// <summary>
	/// Does the dispatcher's part: builds the monitoring tree of an IED type from a description file and prints it
	/// </summary>
	public class Program
	{
		#region Main
		/// <summary>
		/// Arguments: FILE IEDTYPE NAMES [TAG], NAMES being the valid names separated by commas
		/// </summary>
		public static int Main(string[] args)
		{
			// FILE, IEDTYPE and NAMES are required and TAG is optional. A usage error returns 2,
			// so callers can tell it apart from a failed load, which returns 1.
			if (args.Length < 3)
			{
				Console.Error.WriteLine("Usage: FILE IEDTYPE NAMES [TAG]");
				return 2;
			}
			XMLHandling handler = new XMLHandling(args[0]);
			Hashtable forceHash = new Hashtable();
			Module[] modules;
			try
			{
				// Splitting on commas turns "PTOC,BIM" into two valid names. GetModules fills
				// forceHash through the ref argument.
				modules = handler.GetModules(args[1], new ArrayList(args[2].Split(',')), ref forceHash);
			}
			catch (PCMToolException)
			{
				return 1; // Already reported
			}

			foreach (Module module in modules)
			{
				Console.WriteLine("Module " + module.Name + " (" + module.Type + ", slot " + module.Slot + ")");
				foreach (Channel channel in module.Channels)
				{
					if (channel == null) continue; // Invalid entry, already reported
					// Each signal gets its own channel, so the first signal is the only one.
					LocalSignal signal = (LocalSignal)channel.Signals[0];
					Console.WriteLine("  Channel " + channel.Name + " (" + channel.Type + ")");
					Console.WriteLine("    Signal " + signal.Name + ": " + signal.ConfigReference
						+ ", digits " + signal.NumberOfDigits + "." + signal.NumberOfDigitsAfterComma
						+ ", unit " + signal.Unit + " " + signal.UnitConversion + ", forcing " + signal.IsForcingPossible);
					if (signal.SignalPredefinedStates == null) continue;
					foreach (SignalState state in signal.SignalPredefinedStates)
					{
						Console.WriteLine("      State " + state.ID + ": " + state.Description
							+ (state.HasPredefinedColor ? ", LED " + state.StateColor.Name : ""));
					}
				}
			}

			// Sorting the keys keeps the output order independent of the Hashtable's order.
			ArrayList forced = new ArrayList(forceHash.Keys);
			forced.Sort();
			foreach (string configReference in forced)
			{
				// The value reads "address:bit", e.g. "40001:3", or "40002:" when there is no bit.
				Console.WriteLine("Force " + configReference + " at " + forceHash[configReference]);
			}
			if (args.Length > 3) Console.WriteLine(args[3] + ": " + handler.GetFirstInnerText(args[3]));
			// The handler is unusable after this, so it comes last.
			handler.DestroyHandler();
			return 0;
		}
		#endregion Main
	}
}

using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;

namespace DRAVEVIO.FI.SignalMonitoringDispatcher
{
	/// <summary>
	/// Signal of a channel as the XML file describes it
	/// </summary>
	public class LocalSignal : Signal
	{
		#region Member variables
		public string Name;
		public Channel Parent;
		public string ConfigReference;
		/// <summary>
		/// An empty NumberOfDigits element gives 1, as signal IL1 in the tests shows.
		/// </summary>
		public int NumberOfDigits;
		public int NumberOfDigitsAfterComma;
		public string Unit;
		public string UnitConversion;
		public bool IsForcingPossible;
		public SignalState[] SignalPredefinedStates;
		#endregion Member variables
	}
}

using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;

namespace DRAVEVIO.FI.SignalMonitoringDispatcher
{
	/// <summary>
	/// Channel of a module, with the signals that are monitored in it
	/// </summary>
	public class Channel
	{
		#region Member variables
		public string Name;
		public ChannelType Type;
		/// <summary>
		/// GetModules puts exactly one LocalSignal here.
		/// </summary>
		public Signal[] Signals;
		public Module Parent;
		#endregion Member variables
	}
}

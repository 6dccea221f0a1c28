namespace DRAVEVIO.FI.SignalMonitoringDispatcher
{
	/// <summary>
	/// Module of an IED, with the channels that are monitored in it
	/// </summary>
	public class Module
	{
		#region Member variables
		public string Name;
		public string Type;
		/// <summary>
		/// Slot is the attribute's text, e.g. "1", not a number.
		/// </summary>
		public string Slot;
		public Channel[] Channels;
		#endregion Member variables
	}
}

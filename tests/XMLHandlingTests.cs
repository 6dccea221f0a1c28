/*
 * Exercises XMLHandling against one inline description file and checks the module tree it builds,
 * the force hash it fills, the text lookups it answers and the errors it reports. Each test calls
 * Load to write the XML to a new temporary file and open a handler on it. Reported captures
 * standard error, because PCMToolException and PCMToolMessage write there as soon as they are
 * constructed. That lets the tests check both the returned values and the reports for entries that
 * were passed over.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using Xunit;

namespace DRAVEVIO.FI.SignalMonitoringDispatcher.Tests
{
	/// <summary>
	/// The jobs of XMLHandling, on a small description file written here
	/// </summary>
	public class XMLHandlingTests
	{
		#region Helpers
		/// <summary>
		/// The XML packs several edge cases into one file: two Version elements, comments at three
		/// depths, an empty NumberOfDigits, a lowercase "binary" type, a channel with no type
		/// attribute, an unknown Bogus node, and signals with an address and a bit, with neither,
		/// and with an address only.
		/// </summary>
		private const string Description = @"<Description>
	<Version>2.0</Version>
	<Version>3.0</Version>
	<IED type=""REX521_1""><Function>AIM</Function></IED>
	<IED type=""REF542""><Function>AIM</Function></IED>
	<Module name=""1.AIM"" type=""Analog input"" slot=""1"">
		<!-- Comments are passed over -->
		<Channel name=""Current"" type=""Analog"">
			<!-- Phase current -->
			<Signal name=""IL1"">
				<ConfigReference>AIM.IL1</ConfigReference>
				<NumberOfDigits />
				<NumberOfDigitsAfterComma>2</NumberOfDigitsAfterComma>
				<Unit unitConversion=""x1000"">A</Unit>
				<ForcingPossible>false</ForcingPossible>
			</Signal>
		</Channel>
		<Channel name=""Earth"" type=""Analog"" refFB=""EF1"">
			<Signal name=""I0""><ConfigReference>EF1.I0</ConfigReference></Signal>
		</Channel>
		<Channel name=""Trip"" type=""binary"" refFB=""PTOC"">
			<Signal name=""TRIP"">
				<ConfigReference>PTOC.TRIP</ConfigReference>
				<ForcingPossible>True</ForcingPossible>
				<ForceAddress>40001</ForceAddress>
				<ForceBit>3</ForceBit>
				<States>
					<!-- Off, then on -->
					<State value=""0"" desc=""Off"" />
					<State value=""1"" desc=""On"" activateLed=""true"">Red</State>
				</States>
			</Signal>
			<Signal name=""START"">
				<ConfigReference>PTOC.START</ConfigReference>
				<ForcingPossible>true</ForcingPossible>
			</Signal>
			<Signal name=""BLOCK"">
				<ConfigReference>PTOC.BLOCK</ConfigReference>
				<ForcingPossible>true</ForcingPossible>
				<ForceAddress>40002</ForceAddress>
			</Signal>
		</Channel>
	</Module>
	<Module name=""2.BIM"" type=""Binary input"" slot=""2"">
		<Channel name=""Inputs"">
			<Signal name=""BI1""><ConfigReference>BIM.BI1</ConfigReference><Bogus /></Signal>
		</Channel>
	</Module>
	<Module name=""3.BIM"" type=""Binary input"" slot=""3"">
		<Channel name=""Block"" type=""Binary"" refFB=""EF1"">
			<Signal name=""BLK""><ConfigReference>EF1.BLK</ConfigReference></Signal>
		</Channel>
	</Module>
	<Module name=""4.CPU"" type=""Processor"" slot=""4"">
		<Channel name=""Self"" type=""Binary"">
			<Signal name=""IRF""><ConfigReference>CPU.IRF</ConfigReference></Signal>
		</Channel>
	</Module>
</Description>";

		/// <summary>
		/// Writes the description file and loads it
		/// </summary>
		private static XMLHandling Load()
		{
			// GetTempFileName creates a fresh empty file, so each Load gets its own copy and tests
			// never share a handler's file.
			string path = Path.GetTempFileName();
			File.WriteAllText(path, Description);
			return new XMLHandling(path);
		}

		/// <summary>
		/// Runs action and returns what it reported on standard error
		/// </summary>
		private static string Reported(Action action)
		{
			// The old writer is restored in finally, so an action that throws does not leave
			// standard error redirected for later tests.
			TextWriter error = Console.Error;
			StringWriter reported = new StringWriter();
			Console.SetError(reported);
			try { action(); }
			finally { Console.SetError(error); }
			return reported.ToString();
		}
		#endregion Helpers

		#region Tests
		[Fact]
		public void LoadFailureIsReportedAndLeavesAnEmptyHandler()
		{
			// The path cannot exist, so the constructor's report is captured without throwing, and
			// the handler it leaves is then checked for how it behaves when empty.
			XMLHandling handler = null;
			string reported = Reported(() => handler = new XMLHandling("/nonexistent/description.xml"));

			Assert.StartsWith("Error: XML Handling init failed: ", reported);
			// After a failed load, a lookup gives an empty string, while GetModules throws.
			Assert.Equal("", handler.GetFirstInnerText("Version"));
			Hashtable forceHash = new Hashtable();
			Assert.Throws<PCMToolException>(() => handler.GetModules("REX521_1", new ArrayList(), ref forceHash));

			// Loading the real file reports nothing. After DestroyHandler the same handler throws
			// NullReferenceException instead.
			Assert.Equal("", Reported(() => handler = Load()));
			handler.DestroyHandler();
			Assert.Throws<NullReferenceException>(() => handler.GetFirstInnerText("Version"));
		}

		[Fact]
		public void GetModulesBuildsTheTreeOfTheIEDsFunctionsAndValidNames()
		{
			Hashtable forceHash = new Hashtable();
			// 1.AIM is kept because the IED's function is AIM. 2.BIM is kept because its name
			// contains the valid name BIM.
			Module[] modules = Load().GetModules("REX521_1", new ArrayList(new string[] { "PTOC", "BIM" }), ref forceHash);

			// 1.AIM by the IED's function, 2.BIM by a valid name; 3.BIM has no channel of a valid name, 4.CPU no valid name
			Assert.Equal(new string[] { "1.AIM", "2.BIM" }, Array.ConvertAll(modules, m => m.Name));
			Assert.Equal("Analog input", modules[0].Type);
			Assert.Equal("1", modules[0].Slot);

			// The Earth channel's refFB is not a valid name; each signal is its own channel
			Channel[] channels = modules[0].Channels;
			// The Trip channel holds three signals and yields three one-signal channels, which is
			// why Trip appears three times. The Earth channel is dropped because its refFB, EF1,
			// is not a valid name.
			Assert.Equal(new string[] { "Current", "Trip", "Trip", "Trip" }, Array.ConvertAll(channels, c => c.Name));
			Assert.Equal(ChannelType.Analog, channels[0].Type);
			// The file says "binary" in lowercase, yet the channel type is Binary.
			Assert.Equal(ChannelType.Binary, channels[1].Type);
			Assert.Same(modules[0], channels[0].Parent);

			LocalSignal current = Assert.IsType<LocalSignal>(Assert.Single(channels[0].Signals));
			Assert.Same(channels[0], current.Parent);
			Assert.Equal("IL1", current.Name);
			Assert.Equal("AIM.IL1", current.ConfigReference);
			// An empty NumberOfDigits element gives 1, not 0.
			Assert.Equal(1, current.NumberOfDigits);
			Assert.Equal(2, current.NumberOfDigitsAfterComma);
			Assert.Equal("A", current.Unit);
			Assert.Equal("x1000", current.UnitConversion);
			Assert.False(current.IsForcingPossible);

			LocalSignal trip = (LocalSignal)channels[1].Signals[0];
			// The file says "True" here and "false" for IL1, so either capitalization parses.
			Assert.True(trip.IsForcingPossible);
			SignalState[] states = trip.SignalPredefinedStates;
			// The comment inside States is skipped, leaving two states. The element text "Red"
			// gives the second state its color.
			Assert.Equal(2, states.Length);
			Assert.Equal("0", states[0].ID);
			Assert.Equal("Off", states[0].Description);
			Assert.False(states[0].ActivateLED || states[0].HasPredefinedColor);
			Assert.Equal("On", states[1].Description);
			Assert.True(states[1].ActivateLED && states[1].HasPredefinedColor);
			Assert.Equal(Color.Red, states[1].StateColor);
		}

		[Fact]
		public void ForceHashHoldsTheForceAddressesOfREX521Only()
		{
			Hashtable forceHash = new Hashtable();
			// Each entry is "address:bit". For example, 40001 and 3 give "40001:3", and a missing
			// bit leaves "40002:". START has no address and gets no entry.
			Load().GetModules("REX521_1", new ArrayList(new string[] { "PTOC" }), ref forceHash);
			// Neither the address nor the bit of one signal goes to the next: PTOC.START has no address, PTOC.BLOCK no bit
			Assert.Equal(2, forceHash.Count);
			Assert.Equal("40001:3", forceHash["PTOC.TRIP"]);
			Assert.Equal("40002:", forceHash["PTOC.BLOCK"]);

			forceHash = new Hashtable();
			// The same signals under REF542 add nothing to the hash.
			Load().GetModules("REF542", new ArrayList(new string[] { "PTOC" }), ref forceHash);
			Assert.Empty(forceHash);
		}

		[Fact]
		public void AnUndescribedIEDTypeThrows()
		{
			Hashtable forceHash = new Hashtable();
			XMLHandling handler = Load();
			// The thrown message names the IED type that was asked for.
			PCMToolException e = Assert.Throws<PCMToolException>(() => handler.GetModules("REX999", new ArrayList(), ref forceHash));
			Assert.Equal("Unsupported IED type: REX999", e.Message);
		}

		[Fact]
		public void GetFirstInnerTextReadsTheFirstElement()
		{
			XMLHandling handler = Load();
			// Only the first of the two Version elements is read, and an absent element gives "".
			Assert.Equal("2.0", handler.GetFirstInnerText("Version"));
			Assert.Equal("", handler.GetFirstInnerText("Missing"));
		}

		[Fact]
		public void InvalidEntriesAreReportedAndPassedOver()
		{
			Hashtable forceHash = new Hashtable();
			Module[] modules = null;
			// REF542 has the function AIM too, so modules[0] is 1.AIM and modules[1] is 2.BIM.
			string reported = Reported(() => modules = Load().GetModules("REF542", new ArrayList(new string[] { "BIM" }), ref forceHash));

			Assert.Contains("Error: Invalid XML file. Signal information contains undefined node: Bogus", reported);
			// The Inputs channel has no type attribute and is reported, yet it and its signal are
			// still built.
			Assert.Contains("Error: Invalid XML file. Channel attribute is missing.", reported);
			Channel inputs = modules[1].Channels[0];
			Assert.Equal("Inputs", inputs.Name);
			Assert.Equal("BIM.BI1", ((LocalSignal)inputs.Signals[0]).ConfigReference);
			Assert.Equal("2", modules[1].Slot);
		}
		#endregion Tests
	}
}

/*
 * Loads an XML description file and turns it into Module, Channel and LocalSignal objects for a
 * given IED type. The constructor parses the file into one XmlDocument, which the reading methods
 * share. GetModules finds the IED element whose type matches and collects the inner XML of its
 * children as allowed function names. It keeps only Module elements whose name, minus its first
 * two characters, is among those names or the caller's list, and builds one Channel per Signal
 * element. GetFirstInnerText reads single values from the same document, and DestroyHandler drops
 * it, so it must come last.
 */
using System;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Collections;

namespace DRAVEVIO.FI.SignalMonitoringDispatcher
{
	/// <summary>
    /// Reads XML representation of modules, channels and signals. Used by SignalMonitoringDispatcher_2_0.cs to build valid Monitoring interface objects
	/// </summary>
	public class XMLHandling
	{
		#region Member variables
		/// <summary>
		/// Starts as an empty document and is filled by the constructor. If loading fails it stays
		/// empty, so GetModules then finds no IED element and throws, and GetFirstInnerText returns
		/// an empty string.
		/// </summary>
		private XmlDocument xDoc = new XmlDocument();
        /// <summary>
        /// Static and shared by all instances. Every user-facing message is looked up here by key,
        /// so a key missing from the resource set yields null and the message loses that part.
        /// </summary>
        private static ResourceManager resourceManager = new ResourceManager("SignalMonitoringDispatcher.Dyn_XMLHandling", Assembly.GetExecutingAssembly());
		#endregion Member variables

		#region Constructor
		/// <summary>
		/// A load failure is reported through a PCMToolMessage with Category.Error instead of being
		/// thrown, so the object is always constructed even when the path or the XML is bad.
		/// </summary>
		public XMLHandling(string XMLpath)
		{
			// Initiate XMLHandling 
			try
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.IgnoreComments = true; // Comments are no part of the description
				settings.DtdProcessing = DtdProcessing.Parse; // A description file may hold a DTD
				// The reader is disposed right after loading, so the file is not held open; all
				// later work runs on the in-memory xDoc.
				using (XmlReader reader = XmlReader.Create(XMLpath, settings)) xDoc.Load(reader);
			}
			catch (Exception e)
			{
				new PCMToolMessage(resourceManager.GetString("initFailed")
					+ ": " + e.Message, //"XML Handling init failed"
                    Category.Error);
			}
		}
		#endregion Constructor

		#region Get Data

		/// <summary>
		/// Parses XML document and creates corresponding C# monitoring objects.
		/// </summary>
		/// <param name="iedType">IED type to look for</param>
        /// <param name="validNames">Used to limit the number of validNames we need to check against. Used when e.g. only modules with xxFB blocks are needed</param>
		/// <param name="forceHash">Contains all forceable signals</param>
		/// <returns></returns>
		public Module[] GetModules(string iedType, ArrayList validNames, ref Hashtable forceHash)
		{
            // Searches the whole document, so an IED element is found at any depth. Only the first
            // one whose type matches is used.
            XmlNodeList nodes = xDoc.GetElementsByTagName("IED");
            XmlNode validNode = null;
			// Get node that contains current IED
            foreach (XmlNode node in nodes)
            {
                try
                {
                    // An IED element without a type attribute makes Attributes["type"] null. The
                    // resulting NullReferenceException is swallowed, so such elements are simply
                    // skipped.
                    if (node.Attributes["type"].Value == iedType)
                    {
                        validNode = node;
                        break;
                    }
                }
                catch { } // If attribute doesn't exist node is wrong
            }
            if (validNode == null) // If compatible IED isn't found, exit with error message 
            {
                // Thrown rather than reported, so callers must be ready to catch PCMToolException
                // when the type is not described in the file.
                throw new PCMToolException(resourceManager.GetString("unsupportedIEDType") + ": " + iedType);
            }

            // Holds the raw inner XML of each child of the matching IED element. A child like
            // <F>OC</F> contributes "OC", which is then matched against stripped module names.
            ArrayList settingXmls = new ArrayList();			
            foreach (XmlNode node in validNode.ChildNodes)
            {
				// Build array of info that should be accessible in this configuration
				// First get information that should always be accessible 
				settingXmls.Add(node.InnerXml);
            }
            validNode = null;
            nodes = null;
			
            // Build array of modules that should have their data displayed.
			// Add modules with valid functions 
			XmlNodeList modules = xDoc.GetElementsByTagName("Module");
            // Collects the Module elements to be turned into objects, in document order, which is
            // also the order of the returned array.
            ArrayList validModules = new ArrayList();
            string valueInXML = "";
            foreach (XmlNode module in modules)
            {
                // Names of two characters or fewer are skipped, which also keeps the Substring(2)
                // below from throwing.
                if (module.Attributes["name"] != null && module.Attributes["name"].Value.Length > 2)
                {
					// Drops exactly the first two characters. For a name "M1OC" the value compared
					// is "OC".
					valueInXML = module.Attributes["name"].Value.Substring(2);
					// Add modules with valid function to validModules array (strip structure XX.-prefix of function)
                    if (settingXmls.Contains(valueInXML) || validNames.Contains(valueInXML)) 
                    {
                        if (!validModules.Contains(module))
                        {
                            // A module with a listed name is still dropped unless at least one
                            // child passes the channel filter. A child passes when it has no refFB
                            // attribute or its refFB is in validNames.
                            bool validModule = false;
                            if (module.ChildNodes != null)
                            {
								foreach (XmlNode channel in module.ChildNodes)
                                {
                                    // Check that at least one of the channels has a function that exists so that not all channels are displayed  
                                    if (channel.Attributes["refFB"] == null || validNames.Contains(channel.Attributes["refFB"].Value))
                                    {
                                        validModule = true;
                                        break;
                                    }
                                }
                            }
                            // Only add if module should be displayed
                            if (validModule == true) validModules.Add(module);
                        }
                    }
                }
            }
            modules = null;
			settingXmls = null;
			valueInXML = null;

            // Sized to the filtered list. Every element in it came from
            // GetElementsByTagName("Module"), so the name check below always holds and every slot
            // gets filled.
            Module[] modulesArray = new Module[validModules.Count];
            int toolModuleNumber = 0;
            int toolChannelNumber = 0;
            int toolSignalNumber = 0;
            // Reset for each signal below, so a signal without ForceAddress never inherits the
            // previous signal's address.
            String force = "";
            String forceBit = "";
            foreach (XmlNode validModule in validModules)
            {
                if (validModule.Name == "Module")
                {
                    // Get Module contents    
                    modulesArray[toolModuleNumber] = new Module();

                    // Count child nodes
                    toolChannelNumber = 0;
                    // First pass sizes the channel array. Each Signal becomes its own Channel, so
                    // the size is the total number of children of the accepted channels. Accepted
                    // channels with 3 and 2 children give 5 entries.
                    foreach (XmlNode channel in validModule.ChildNodes)
                    {
                        if (channel.Attributes["refFB"] == null || validNames.Contains(channel.Attributes["refFB"].Value))
                        {
                            // Counts all children, not only Signal elements. A non-Signal child
                            // therefore leaves an unfilled, null entry at the end of toolChannels.
                            toolChannelNumber += channel.ChildNodes.Count;
                        }
                    }
                    
					Channel[] toolChannels = new Channel[toolChannelNumber];
                    // Reused as the write index into toolChannels for the second pass.
                    toolChannelNumber = 0;
                    // Second pass applies the same refFB filter as the sizing pass, so the number
                    // of written channels never exceeds the array length.
                    foreach (XmlNode xmlChannel in validModule.ChildNodes)
                    {
                        if (xmlChannel.Name == "Channel")
                        {
                            // Check if this is the correct function block
                            if (xmlChannel.Attributes["refFB"] == null || validNames.Contains(xmlChannel.Attributes["refFB"].Value))
                            {
                                // Get Channel contents
                                LocalSignal[] toolSignals = new LocalSignal[xmlChannel.ChildNodes.Count];
                                // Index into toolSignals, advanced once per Signal element.
                                toolSignalNumber = 0;
                                foreach (XmlNode xmlSignal in xmlChannel.ChildNodes)
                                {                                                           
                                    // Each Signal element produces a fresh Channel holding only
                                    // that signal. Two Channel objects from the same XML channel
                                    // therefore share a name and type but not an instance.
                                    if (xmlSignal.Name == "Signal")
                                    {
                                        // Get Signal contents
                                        Channel toolChannel = new Channel();
                                        LocalSignal signal = new LocalSignal();
                                        force = ""; // Force address and bit are given for each signal
                                        forceBit = "";

                                        // Get Signal info in signal object
                                        foreach (XmlNode node in xmlSignal.ChildNodes)
                                        {
                                            // A failure inside one child, such as a non-numeric
                                            // digit count or a state without desc, only loses that
                                            // child. The loop goes on with the remaining children
                                            // of the signal.
                                            try
                                            {
                                                switch (node.Name)
                                                {
                                                    case "ConfigReference": // Save designation for function in configuration to identify it later on
                                                        {
                                                            signal.ConfigReference = node.InnerXml;
                                                            break;
                                                        }
                                                    case "NumberOfDigits":
                                                        // An empty element falls back to one digit. A
                                                        // non-numeric value makes Convert.ToInt32 throw, and
                                                        // the catch below handles it.
                                                        if (node.InnerXml == "") signal.NumberOfDigits = 1;
                                                        else signal.NumberOfDigits = Convert.ToInt32(node.InnerXml);
                                                        break;
                                                    case "NumberOfDigitsAfterComma":
                                                        // An empty element means no digits after the comma.
                                                        if (node.InnerXml == "") signal.NumberOfDigitsAfterComma = 0;
                                                        else signal.NumberOfDigitsAfterComma = Convert.ToInt32(node.InnerXml);
                                                        break;
                                                    case "Unit":
                                                        {
                                                            signal.Unit = node.InnerXml;
                                                            // The conversion is optional. Without the attribute,
                                                            // UnitConversion keeps whatever value the
                                                            // LocalSignal constructor gives it.
                                                            if (node.Attributes["unitConversion"] != null)
                                                            {
                                                                signal.UnitConversion = node.Attributes["unitConversion"].Value;
                                                            }
                                                            break;
                                                        }
                                                    case "ForcingPossible":
                                                        // Case-insensitive, so "True" and "TRUE" also enable
                                                        // forcing. Any other text, including empty, disables
                                                        // it.
                                                        if (string.Compare(node.InnerXml, "true", true) == 0)
                                                        {
                                                            signal.IsForcingPossible = true;
                                                        }
                                                        else
                                                        {
                                                            signal.IsForcingPossible = false;
                                                        }
                                                        break;
                                                        //For REX 521:
                                                    case "ForceAddress":
                                                        // Kept only in a local until the signal is complete,
                                                        // because it goes into forceHash rather than onto
                                                        // the signal.
                                                        force = node.InnerXml;
                                                        break;
                                                    case "ForceBit":
                                                        forceBit = node.InnerXml;
                                                        break;
                                                    // Each child element is one selectable state. If any
                                                    // child lacks desc or value, the exception skips the
                                                    // assignment below, and the signal gets no states
                                                    // from this element at all.
                                                    case "States":
                                                        {
                                                            // Get state info
                                                            ArrayList allPossibleStates = new ArrayList();

                                                            // Get all states and save them in an array
                                                            foreach (XmlNode stateNode in node.ChildNodes)
                                                            {
                                                                SignalState pState = new SignalState();
                                                                pState.Description = stateNode.Attributes["desc"].Value;
                                                                pState.ID = stateNode.Attributes["value"].Value;
                                                                if (stateNode.Attributes["activateLed"] != null)
                                                                {
                                                                    // Compared case-sensitively, unlike ForcingPossible,
                                                                    // so only the exact text "true" turns the LED on.
                                                                    if (stateNode.Attributes["activateLed"].Value == "true")
                                                                    {
                                                                        pState.ActivateLED = true;
                                                                        if (!string.IsNullOrEmpty(stateNode.InnerXml))
                                                                        {
                                                                            // Only these four color names are recognised. Any
                                                                            // other text leaves HasPredefinedColor at its
                                                                            // default while the LED flag stays set.
                                                                            switch (stateNode.InnerXml)
                                                                            {
                                                                                case "Red":
                                                                                    pState.HasPredefinedColor = true;
                                                                                    pState.StateColor = Color.Red;
                                                                                    break;
                                                                                case "Green":
                                                                                    pState.HasPredefinedColor = true;
                                                                                    pState.StateColor = Color.Green;
                                                                                    break;
                                                                                case "Blue":
                                                                                    pState.HasPredefinedColor = true;
                                                                                    pState.StateColor = Color.Blue;
                                                                                    break;
                                                                                case "Yellow":
                                                                                    pState.HasPredefinedColor = true;
                                                                                    pState.StateColor = Color.Yellow;
                                                                                    break;

                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                allPossibleStates.Add(pState);
                                                            }

                                                            // Add all states to signal
                                                            signal.SignalPredefinedStates = (SignalState[])allPossibleStates.ToArray(typeof(SignalState));
                                                            break;
                                                        }
                                                    default:
                                                        {
                                                            // Unknown child elements are reported, not thrown,
                                                            // so parsing continues with the signal's other
                                                            // children.
                                                            new PCMToolMessage(resourceManager.GetString("invalidXMLFile") + " " + resourceManager.GetString("undefinedNodeInSignal") + ": " + node.Name, Category.Error); //"Invalid XML file. Signal information contains undefined node"
                                                            break;
                                                        }
                                                }
                                            }
                                            catch
                                            {
                                                new PCMToolException(resourceManager.GetString("invalidXMLFile") + " " + resourceManager.GetString("undefinedNodeInSignal") + ": " + node.Name, Category.Error); //"Invalid XML file. Signal information contains undefined node"
                                            }
                                        }

                                        // After all information is gathered, save signal name
                                        try
                                        {
                                            // The name is read after the children so that a
                                            // missing attribute affects only the name and not the
                                            // values already gathered.
                                            signal.Name = xmlSignal.Attributes["name"].Value;
                                        }
                                        catch
                                        {
                                            new PCMToolException(resourceManager.GetString("invalidXMLFile") + " " + resourceManager.GetString("signalValueNotDefined")); //"Invalid XML file. Signal value not defined"
                                        }

                                        // Parent is linked before the channel's name and type are
                                        // set. It is the same object, so the later assignments are
                                        // still visible through the signal.
                                        signal.Parent = toolChannel;
                                        toolSignals[toolSignalNumber] = signal; // Add signal to signals array
                                        // Force data is recorded only for IED types starting with
                                        // "REX521" and only for forceable signals. The first
                                        // signal with a given ConfigReference wins. With
                                        // ForceAddress "120" and ForceBit "4", the stored value is
                                        // "120:4". A missing ForceBit gives "120:".
                                        if (signal.IsForcingPossible && iedType.StartsWith("REX521"))
                                        {
                                            if(!forceHash.Contains(signal.ConfigReference))
                                            {
                                                // A forceable signal without a ForceAddress is left
                                                // out of the table.
                                                if (force != "")
                                                {
                                                    forceHash.Add(signal.ConfigReference, force + ":" + forceBit);
                                                }
                                            }
                                        }
                                        toolSignalNumber++; // Next signal

                                        // After all information is gathered save channel info 
                                        try
                                        {
                                            toolChannel.Name = xmlChannel.Attributes["name"].Value;
                                            // Enum.Parse is called with ignoreCase true, so the
                                            // type attribute may be written in any letter case. If
                                            // the name attribute is missing, the type is not read
                                            // either, because both are in the same try.
                                            toolChannel.Type = (ChannelType)Enum.Parse(typeof(ChannelType), xmlChannel.Attributes["type"].Value, true);
                                        }
                                        catch
                                        {
                                            new PCMToolException(resourceManager.GetString("invalidXMLFile") + " " + resourceManager.GetString("channelAttributeMissing")); //"Invalid XML file. Channel attribute is missing." 
                                        }

                                        // Add signal array to Channel array
                                        toolChannel.Signals = new Signal[] { signal };
                                        // Points at the module object created for this XML module.
                                        // Its name, type and slot are filled only after all its
                                        // channels are built.
                                        toolChannel.Parent = modulesArray[toolModuleNumber];
                                        // Writes at the running index shared across all XML
                                        // channels of this module, so signals of successive
                                        // channels follow each other without gaps.
                                        toolChannels[toolChannelNumber] = toolChannel;
                                        toolChannelNumber++;
                                    }
                                    else
                                    {
                                        new PCMToolException(resourceManager.GetString("invalidXMLFile") + " " + resourceManager.GetString("onlySignalsInChannel")); //"Invalid XML file. Only Signal nodes can be found in Channel"
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A non-Channel child of a module is skipped here. Its children were
                            // still counted in the sizing pass if it had no refFB or a listed one.
                            new PCMToolException(resourceManager.GetString("invalidXMLFile") + " " + resourceManager.GetString("onlyChannelsInModules"));  //"Invalid XML file. Only Channel nodes can be found in Module."
                        }
                    }

                    // After all Signal information is gathered save Module info
                    try
                    {
                        // Read in order name, type, slot inside one try, so a missing attribute
                        // leaves it and the following ones unset while earlier ones stay assigned.
                        modulesArray[toolModuleNumber].Name = validModule.Attributes["name"].Value;
                        modulesArray[toolModuleNumber].Type = validModule.Attributes["type"].Value;
                        modulesArray[toolModuleNumber].Slot = validModule.Attributes["slot"].Value;
                    }
                    catch
                    {
                        new PCMToolException(resourceManager.GetString("invalidXMLFile") + " " + resourceManager.GetString("moduleAttributesNotDefined")); //"Invalid XML file. Module attributes are not defined."
                    }

                    // May contain trailing null entries when a channel held non-Signal children.
                    modulesArray[toolModuleNumber].Channels = toolChannels;
                    toolModuleNumber++; // Next module	
                }
            }
            validModules = null;
			return modulesArray;
		}
		#endregion Get Data
        #region Get single value
        /// <summary>
        /// Returns the inner text of the first element with the given tag name anywhere in the
        /// document, or an empty string when there is none. Throws if called after DestroyHandler,
        /// since the lookup sits outside the try.
        /// </summary>
        public string GetFirstInnerText(string text)
        {
            XmlNodeList nodes = xDoc.GetElementsByTagName(text);
            if (nodes.Count > 0)
			{
				try
				{
					return nodes[0].InnerText;
				}
				catch
				{ }
			}
			return "";
		}

        /// <summary>
        /// Releases the parsed document. Any later call to GetModules or GetFirstInnerText on this
        /// instance fails with a NullReferenceException, so this must be the last call.
        /// </summary>
        public void DestroyHandler()
        {
            xDoc = null;
        }
        #endregion
	}
}

/*
 * Connects a card-and-relay controller to the shared DeviceConnection model, over either a BioNet
 * TCP control or a BioKSP UDP control chosen once by _kimaldiUdpCommunication. ConnectEthernet
 * opens the port, attaches the library events to the handlers here and puts the nodes in FreeRun
 * mode. After that, card tracks, UART frames and digital input masks arrive as events, are decoded
 * into card numbers or input states, and are raised again as CardVerifyKimaldi,
 * CardVerifyKimaldiButtonClicked or KimaldiOnDigitalInput. In UDP mode _kspIdDevRelations maps
 * each idDevice to a KSPAdress, which addresses outgoing relay commands and traces incoming events
 * back to an idDevice. A one-minute timer, restarted after each relay command, tests the TCP link
 * and rebuilds the connection when the test fails; most of the other overrides do no device work
 * and return fixed values, many after raising ErrorConnectingDevice.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using DeviceConnections;
using Kimaldi;
using AccessUtils;
using System.Threading;

namespace KimaldiConnectorForm
{
	/// <summary>
	/// The constructor only prepares state. Nothing talks to the hardware until ConnectEthernet
	/// succeeds, and every handler below depends on the event wiring done there.
	/// </summary>
	public class KimaldiConnector : DeviceConnection
	{
		#region Constructores, variables y timers

		/// <summary>
		/// TCP control. _kimaldiPing_Elapsed swaps this for a fresh instance before reconnecting,
		/// so events are only wired to whichever instance ConnectEthernet last set up.
		/// </summary>
		BioNet _kimaldiControl = new BioNet();
		/// <summary>
		/// UDP control, used in place of _kimaldiControl when _kimaldiUdpCommunication is set. Its
		/// commands and events carry an AppId and NodeId pair, which is why _kspIdDevRelations and
		/// GetIdDevice exist.
		/// </summary>
		BioKSP _kimaldiControlUDP = new BioKSP();
		/// <summary>
		/// Set to FreeRun here; the setup calls in ConnectEthernet pass the FreeRun constant
		/// directly rather than reading this field.
		/// </summary>
		byte _mode;
		/// <summary>
		/// Status byte of the latest open, hot reset, relay or switch call, overwritten by each and
		/// compared with DeviceResult.Success.
		/// </summary>
		byte _result;
		/// <summary>
		/// Maps a DoorTypeKimaldi input (S1, S2, UART0, Wiegand) to the ReaderTypeKimaldi wired to
		/// it; the handlers unbox values as ReaderTypeKimaldi, and UART data or prefixed tracks for
		/// a door type missing here are dropped.
		/// </summary>
		Hashtable _doorDevices;
		KimaldiConnectorForm _kimaldiDeviceForm;
        /// <summary>
        /// Cast to int, this is the number of leading hex digits skipped when a card number is cut
        /// from a ten-digit hex string in the Data10H parsers.
        /// </summary>
        DeviceConnection.KimaldiCardType _cardType;
		/// <summary>
		/// When true, an input that goes from not 1 to 1 also pulses the relay with the same number
		/// through UnlockDoor.
		/// </summary>
		bool _button;
        /// <summary>
        /// Created in InitTimers and started only by ConnectEthernet; the relay methods stop and
        /// restart it.
        /// </summary>
        System.Timers.Timer _kimaldiPing;
        /// <summary>
        /// idDevice to last node time-out result, seeded with 0 for every configured idDevice by
        /// BuildNodeTimeOutResults.
        /// </summary>
        Hashtable _nodeTimeOutResults;
        /// <summary>
        /// Fixed at construction; connect, disconnect, restart, relay and switch calls all branch
        /// on it to pick the UDP or TCP control.
        /// </summary>
        bool _kimaldiUdpCommunication;

        /// <summary>
        /// Most arguments go straight to the base constructor; this body only fills
        /// transport-specific state and does not open a connection. _kspIdDevRelations has to be
        /// assigned before BuildNodeTimeOutResults runs, because that table is built from its keys.
        /// </summary>
        public KimaldiConnector(string idDevice, string name, string location, string ip, int port, Hashtable doorDevices, DeviceConnection.KimaldiCardType cardType, bool button, Hashtable kspIdDevRelations, bool kimaldiUdpCommunication,
                                bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int deviceTimeZone, 
                                int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice, int secondsToIgnoreMovementsFromIntegrationDevice, bool realTimeMovs):base(idDevice, name, location, ip, port ,doorDevices, timeDevice, accessDevice, deleteMovimentsAfterImport, 
                                isIntegrated,  needCardConversion,  needSentTwoCards,  numberToAddTwoCards,  useGroups,  addHoursInDaylightSavings,  deviceTimeZone,  valueAddInSummerTime,  timeAndAccessMovementDefinedInDevice,  exclusiveTaskDevice,  secondsToIgnoreMovementsFromIntegrationDevice, realTimeMovs)
		{
			_kimaldiDeviceForm = new KimaldiConnectorForm(this);
			
			// Any exception from pushing the name and IP into the form is swallowed so
			// construction still completes.
			try
			{
				_kimaldiDeviceForm.DevName = _name;
				_kimaldiDeviceForm.DevIp = _ip;
			}
			catch {}

			_doorDevices = doorDevices;
			_mode = Convert.ToByte(KimaldiMode.FreeRun);
			_result = Convert.ToByte(DeviceResult.NotDevice);
            _deviceType = DevicesType.Kimaldi;
            _timeTrackDeviceType = TimeTrackDevicesType.NotTimeTrackDevice;
			_cardType = cardType;
			_button = button;
			// All four inputs start at 0, giving the first DigitalInputReceive call a known
			// previous state for its 0-to-1 check.
			FillDigitalInput();
            _kimaldiUdpCommunication = kimaldiUdpCommunication;

            // Only creates the timer and hooks its handler; the first ping waits until
            // ConnectEthernet starts it.
            InitTimers();
            _kspIdDevRelations = kspIdDevRelations;
            _nodeTimeOutResults = BuildNodeTimeOutResults(_kspIdDevRelations);
		}

        /// <summary>
        /// Interval is in milliseconds, so once started the ping runs every 60 seconds; AutoReset
        /// keeps its default, so it repeats until stopped.
        /// </summary>
        private void InitTimers()
        {
            _kimaldiPing = new System.Timers.Timer();
            _kimaldiPing.Interval = 60000;
            _kimaldiPing.Elapsed += new System.Timers.ElapsedEventHandler(_kimaldiPing_Elapsed);

        }

        /// <summary>
        /// Replaces the table instead of clearing it. Keys are input numbers 1 to 4 as boxed ints
        /// and 0 means inactive; DigitalInputReceive also calls this to reset every input when a
        /// zero mask arrives.
        /// </summary>
        private void FillDigitalInput()
		{
			_digitalInput = new Hashtable();
			_digitalInput.Add(1, 0);
			_digitalInput.Add(2, 0);
			_digitalInput.Add(3, 0);
			_digitalInput.Add(4, 0);
		}

		#endregion
		
		#region Eventos	

        /// <summary>
        /// UDP hot-reset answer. The node is resolved to its idDevice first; a node not in
        /// _kspIdDevRelations is reported under "0", the fallback of GetIdDevice.
        /// </summary>
        private void _kimaldiControl_AnsHotResetUDP(byte uiAppId, byte uiNodeId)
        {
            LogMessage("On _kimaldiControl_AnsHotResetUDP receive !  ");

            ConnectedDevice(this, GetIdDevice(uiAppId, uiNodeId));
        }

		/// <summary>
		/// TCP hot-reset answer. There is one node per connection, so the connector's own IdDevice
		/// is announced as connected.
		/// </summary>
		internal void _kimaldiControl_AnsHotReset()
		{
            LogMessage("On _kimaldiControl_AnsHotReset receive !  ");

            ConnectedDevice(this, base.IdDevice);
		}
        
		/// <summary>
		/// Raised by the TCP control when its socket closes. The event sender, not this connector,
		/// is passed to DisconnectedDevice.
		/// </summary>
		public void _kimaldiControl_TCPClose( object sender, System.EventArgs e)
		{
			DisconnectedDevice(sender, _idDevice);
		}

        /// <summary>
        /// UDP digital input: maps the node to its idDevice and shares the decoding in
        /// DigitalInputReceive with the TCP path.
        /// </summary>
        private void _kimaldiControl_OnDigitalInputUDP(byte uiAppId, byte uiNodeId, byte DigInput)
        {
            DigitalInputReceive(DigInput, GetIdDevice(uiAppId, uiNodeId));
        }

		/// <summary>
		/// TCP digital input, attributed to this connector's own id.
		/// </summary>
		public void _kimaldiControl_OnDigitalInput(byte DigInput)
		{
            DigitalInputReceive(DigInput, _idDevice);
		}

        /// <summary>
        /// Turns a bit mask into per-input states keyed 1 to 4, where key k follows bit k counting
        /// from the lowest bit as 1. Example: DigInput 5 gives "101", length 3; the padding loop
        /// sets key 4 to 0, then i=0 sets key 3 to 1, i=1 sets key 2 to 0, i=2 sets key 1 to 1.
        /// Whatever happens, the table is raised afterwards through KimaldiOnDigitalInput; any
        /// exception is logged and nothing is raised.
        /// </summary>
        private void DigitalInputReceive(byte DigInput, string idDevice)
        {
            try
            {
                AccessUtils.AccessUtils.Log.Info("On _kimaldiControl_OnDigitalInput receive ! DigInput : " + DigInput.ToString());
                // A zero mask skips the bit walk and resets every input through FillDigitalInput
                // below.
                if (DigInput != 0)
                {
                    AccessUtils.AccessUtils.Log.Info("DigInput : " + DigInput.ToString());
                    // Base-2 text with no leading zeros, most significant bit first, which is why
                    // the key is computed as length - i.
                    string strDigital = Convert.ToString(DigInput, 2);
                    int length = strDigital.Length;

                    // Inputs above the highest set bit never appear in the string, so they are
                    // cleared here explicitly.
                    if (length < 4)
                    {
                        for (int i = 0; i < 4 - length; i++)
                        {
                            DigitalInput[4 - i] = 0;
                        }
                    }

                    // Makes sure printTicket fires at most once per mask, however many bits are
                    // set.
                    bool sended = false;
                    for (int i = 0; i < length; i++)
                    {
                        AccessUtils.AccessUtils.Log.Info("Iterating for digital values");
                        if (strDigital[i] == '1')
                        {
                            AccessUtils.AccessUtils.Log.Info("digitalValue[" + i.ToString() + "] set to '1'! ");
                            // Relay pulse on a rising edge only: the previous value is read before
                            // the key is set to 1, so an input held at 1 across events opens the
                            // door once. The pulse uses delay 20 and the door number equal to the
                            // input number.
                            if (_button)
                            {
                                AccessUtils.AccessUtils.Log.Info("In button -> digital DigitalInput[length - i] : " + Convert.ToInt16(DigitalInput[length - i]).ToString());
                                if (Convert.ToInt16(DigitalInput[length - i]) != 1)
                                {
                                    this.UnlockDoor(idDevice, 20, length - i, false);
                                }
                            }
                            // Recorded after the edge check so the next event compares against
                            // this state.
                            DigitalInput[length - i] = 1;
                            // printTicket receives the whole mask string, not the index of the bit
                            // that triggered it.
                            if (!sended)
                            {
                                printTicket(strDigital, idDevice);
                                sended = true;
                            }
                        }
                        else
                        {
                            DigitalInput[length - i] = 0;
                        }
                    }
                }
                else
                {
                    AccessUtils.AccessUtils.Log.Info("e.digInput " + DigInput.ToString() + " != 0 !! Going to reset hashtable!");
                    // Fires when DigInput is 0; despite the wording of the log text, this is the
                    // all-inputs-off case.
                    FillDigitalInput();
                }
                // The device whose input changed and the connector's own id are both passed, so
                // listeners can tell UDP nodes apart.
                KimaldiOnDigitalInput(new DeviceConnections.KimaldiOnDigitalInputEventArgs(DigitalInput, idDevice, _idDevice));
            }
            catch (Exception err)
            {
                AccessUtils.AccessUtils.Log.Error("Error on _kimaldiControl_OnDigitalInput for ksp : " + IdDevice, err);
            }
        }
        
        /// <summary>
        /// Forwards the raw binary mask text, for example "101" when inputs 1 and 3 are active,
        /// together with the reporting idDevice.
        /// </summary>
        private void printTicket(String button, string idDevice)
        {
            CardVerifyKimaldiButtonClicked(this, new CardVerifyKimaldiButtonClickEventArgs(button, idDevice));
        }

		/// <summary>
		/// Drops one leading "F" and keeps at most the first 13 characters. Example:
		/// "F12345678901234" becomes "12345678901234" (14 characters), then "1234567890123".
		/// </summary>
		private string ParseBarcode(string dataFromReader)
		{
			string allData = dataFromReader.StartsWith("F") ? dataFromReader.Remove(0, 1) : dataFromReader;

            return allData.Length > 13 ? allData.Substring(0, 13) : allData;
		}

        /// <summary>
        /// UDP UART answer: resolves the node, then decodes in UARTReceived like the TCP path. The
        /// Ins argument is not used.
        /// </summary>
        private void _kimaldiControl_AnsInputUARTUDP(byte uiAppId, byte uiNodeId, byte NumUART,string Ins, string Data)
        {
            UARTReceived(NumUART, Data, GetIdDevice(uiAppId, uiNodeId));
        }

		/// <summary>
		/// TCP UART answer, attributed to this connector's own id.
		/// </summary>
		public void _kimaldiControl_AnsInputUART( byte NumUART ,string Ins,string Data)
		{
            UARTReceived(NumUART, Data, _idDevice);
		}

        /// <summary>
        /// Decodes a UART frame according to the reader configured for that port and raises
        /// CardVerifyKimaldi with the result. Port 0 is read as door S1 and port 1 as S2; any other
        /// port, or a door not in _doorDevices, returns without raising anything. number10H starts
        /// at "-1" and keeps that value if decoding fails inside the inner try, in which case the
        /// event is still raised.
        /// </summary>
        private void UARTReceived(byte NumUART, string Data, string idDevice)
        {
            try
            {
                AccessUtils.AccessUtils.Log.Info("UART receive!!! " + Data);
                // A null frame is logged and dropped before any parsing.
                if (Data == null)
                {
                    LogMessage("Uart value receive is null!");
                    return;
                }

                DoorTypeKimaldi doorType = DoorTypeKimaldi.Disable;
                string allData = string.Empty;
                string number10H = "-1";

                // Port numbers map to door types here; the door must also appear in _doorDevices
                // or the frame is ignored.
                if (NumUART == 0)
                {
                    doorType = DoorTypeKimaldi.S1;

                    if (!_doorDevices.Contains(doorType))
                    {
                        AccessUtils.AccessUtils.Log.Info("_doorDevices dont contain UART_0");
                        return;
                    }
                }
                else if (NumUART == 1)
                {
                    doorType = DoorTypeKimaldi.S2;

                    if (!_doorDevices.Contains(doorType))
                    {
                        AccessUtils.AccessUtils.Log.Info("_doorDevices dont contain UART_1");
                        return;
                    }
                }
                else
                {
                    // Only UART ports 0 and 1 are handled; the frame is dropped.
                    AccessUtils.AccessUtils.Log.Info("return end!!");
                    return;
                }
                
                // Exceptions thrown by the reader branches below land in the catch at the end and
                // are only logged, so execution still reaches the CardVerifyKimaldi call.
                try
                {

                    // ParseMessageRS232_Data10H fills allData with ten hex digits, but allData is
                    // then overwritten with the decimal number, so both event fields carry the
                    // same text.
                    if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.WGEMIN)
					{
						number10H = ParseMessageRS232_Data10H(Data, out allData).ToString();
						AccessUtils.AccessUtils.Log.Info("number10H for RFID_EM uart : " + number10H);
                        allData = number10H;
					}	
					else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.Magstripe)
					{
                        // Magstripe frames keep only the text after the first ';' with the final
                        // character dropped. Example: "%ABC;1234=99?" has its ';' at index 4, so
                        // Substring(5, 13 - 4 - 2) gives "1234=99", which ParseMessageMagstripe
                        // turns into 1234. Without a ';', IndexOf returns -1 and only the last
                        // character is dropped.
                        string dataFromReader = Data;
						
						int indexOfSemi =  dataFromReader.IndexOf(';');
                        string finalData = dataFromReader.Substring(indexOfSemi + 1, dataFromReader.Length - indexOfSemi - 2);
						

                        number10H = ParseMessageMagstripe(finalData, out allData).ToString();
                        allData = number10H;
						AccessUtils.AccessUtils.Log.Info("number10H for Magstripe uart : " + number10H);
					}
					else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.Mifare)
					{
						// ParseMessageRS232_Data10HMifare returns 0 rather than throwing on a bad
						// frame, so a malformed Mifare frame is reported with number "0".
						number10H = ParseMessageRS232_Data10HMifare(Data).ToString();
                        allData = number10H;
						AccessUtils.AccessUtils.Log.Info("number10H for mifare uart : " + number10H);
					}
					else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.MifarePromag)
					{
                        try
                        {
							// Drops the first character and the last three, reads the rest as hex,
							// keeps the low 24 bits and appends the fixed suffix 10001000, i.e.
							// (low24 << 8) + 136. Example: hex "1000001" is 16777217, binary "1"
							// followed by 23 zeros and "1"; its last 24 bits are 1, so the result
							// is 256 + 136 = 392. A value under 24 bits makes Substring throw, and
							// the frame is dropped with no event.
							string hexRemoveChecksum = Data.Substring(1, Data.Length - 4);
							long decConversion = Convert.ToInt64(hexRemoveChecksum, 16);
							string binConversion = Convert.ToString(decConversion, 2);
							string finalconversion = binConversion.Substring(binConversion.Length - 24);
							finalconversion = finalconversion + "10001000";
							number10H = Convert.ToInt64(finalconversion, 2).ToString();
							allData = number10H;
						}
						catch (Exception)
						{
							// Unlike the other branches, a parse failure here returns at once, so
							// no event is raised.
							return;
						}
                    }
                    else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.Barcode)
					{

						///////// Remove Ket char "F" if it exists
						if (Data.StartsWith("F"))
						{
							// Barcode frames go through the same trimming as ParseBarcode, done
							// inline: one leading "F" is removed, then characters are cut from the
							// end until at most 13 remain.
							AccessUtils.AccessUtils.Log.Debug("remove char F from barcode type: "+Data);
							Data = Data.Remove(0, 1);
							AccessUtils.AccessUtils.Log.Debug("Number after delete char F: " + Data);
						}

						//////// Remove last chars until is equal to 13 chars
						while (Data.Length > 13)
						{
							AccessUtils.AccessUtils.Log.Debug("Number has more than 13: " + Data);
							Data = Data.Remove(Data.Length - 1);
						}
						number10H = Data;
						allData = number10H;
                   }

                    else
					{
						// Reader types with no UART decoding here drop the frame without an event.
						AccessUtils.AccessUtils.Log.Info("final else");
						return;
					}

                    try
                    {
                        AccessUtils.AccessUtils.Log.Info("calling CardVerifyKimaldi");
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (Exception err)
                {
                    // Logged at Info level only; number10H and allData keep whatever they held
                    // when the exception happened.
                    AccessUtils.AccessUtils.Log.Info("Error on _kimaldiControl_AnsInputUART", err);
                }
                // Raised for every frame that passed the port and door checks and did not return
                // early, carrying both the reporting idDevice and the connector's own _idDevice.
                CardVerifyKimaldi(this, new CardVerifyKimaldiEventArgs(idDevice, _name, _ip, doorType, number10H, allData, _idDevice));
            }
            catch (Exception err)
            {
                AccessUtils.AccessUtils.Log.Error("Error on _kimaldiControl_AnsInputUART", err);
            }
        }
			
        /// <summary>
        /// UDP track event: resolves the node, then shares TTLReceived with the TCP path.
        /// </summary>
        private void _kimaldiControl_OnTrackUDP(byte uiAppId, byte uiNodeId, string Track)
        {
            TTLReceived(Track, GetIdDevice(uiAppId, uiNodeId));

        }

		/// <summary>
		/// TCP track event, attributed to this connector's own id.
		/// </summary>
		public void _kimaldiControl_OnTrack(string Track)
		{
            TTLReceived(Track, _idDevice);
		}

        /// <summary>
        /// Decodes a track string according to the reader configured for its door and raises
        /// CardVerifyKimaldi. The first character selects the door: "*" for UART0, "#" for Wiegand,
        /// anything else UART0 as well. Reader branches strip that character before parsing, and
        /// most return without raising when parsing fails.
        /// </summary>
        private void TTLReceived(string Track, string idDevice)
        {
            try
            {
                AccessUtils.AccessUtils.Log.Info("TTL receive!!! " + Track);
                string allNumber = string.Empty;
                string allData = string.Empty;
                string number10H = "-1";

                DoorTypeKimaldi doorType = DoorTypeKimaldi.Disable;
                // Prefixed tracks are checked against _doorDevices and dropped when their door is
                // not configured.
                if (Track.StartsWith("*"))
                {
                    doorType = DoorTypeKimaldi.UART0;
                    if (!_doorDevices.Contains(doorType))
                    {
                        AccessUtils.AccessUtils.Log.Info("Track.StartsWith * - return: doortype:  " + doorType.ToString());
                        return;
                    }
                }
                else if (Track.StartsWith("#"))
                {
                    doorType = DoorTypeKimaldi.Wiegand;

                    
                    if (!_doorDevices.Contains(doorType))
                    {
                        AccessUtils.AccessUtils.Log.Info("Track.StartsWith # - return: doortype:  " + doorType.ToString());
                        return;
                    }
                    
                }
                else
                {
                    // Tracks with no recognised prefix are treated as UART0 without the membership
                    // check made for the prefixed forms; the reader lookup below then runs on that
                    // door as it stands.
                    doorType = DoorTypeKimaldi.UART0;
                    AccessUtils.AccessUtils.Log.Info("Track.StartsWith Nothing - return: ");
                }

                try
				{
					AccessUtils.AccessUtils.Log.Info("start");

                    if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.WGEMIN)
                    {
                        try
                        {
							AccessUtils.AccessUtils.Log.Info("***** RFID_EM *****");
                            // Example for WGEMIN: Track "*305419896" gives 305419896 = 0x12345678,
                            // "12345678" with its first two hex digits dropped is "345678", and
                            // parsing that gives 3430008. A value below 0x100 leaves too few hex
                            // digits for Substring(2, ...) and the track is dropped.
                            allNumber = Track.Remove(0, 1);
                            AccessUtils.AccessUtils.Log.Info("allNumber: " + allNumber);
							 
							allData = Convert.ToInt64(allNumber).ToString("X");
							AccessUtils.AccessUtils.Log.Info("allData: " + allData);
							allData = allData.Substring(2, allData.Length - 2);
							AccessUtils.AccessUtils.Log.Info("allData: " + allData);
							long number = long.Parse(allData, System.Globalization.NumberStyles.HexNumber);
                            number10H = number.ToString();
							AccessUtils.AccessUtils.Log.Info("number10H: " + number10H);
							allData = number10H;
						}
						catch (Exception ex)
						{
							AccessUtils.AccessUtils.Log.Error(ex.Message,ex);
							AccessUtils.AccessUtils.Log.Info("return conversion EM");
							return;
						}
                    }
                    
                    else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.Mifare)
                    {
                        try
                        {
							AccessUtils.AccessUtils.Log.Info("***** RFID_Mifare *****");
                            // Every '#' is removed, not just the first character; the remaining
                            // text must parse as a decimal long or the track is dropped.
                            Track = Track.Replace("#", "");
                            allNumber = Track;
							number10H = Convert.ToInt64(allNumber).ToString();
                            allData = number10H;
						}
						catch
						{
							AccessUtils.AccessUtils.Log.Info("return");
							return;
						}
                    }

                    else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.Magstripe)
                    {
                        try
                        {
							AccessUtils.AccessUtils.Log.Info("***** Magstripe *****");
                            // After the prefix is removed, ParseMessageMagstripe cuts at '=' and
                            // parses the digits before it.
                            allNumber = Track.Remove(0, 1);
							AccessUtils.AccessUtils.Log.Info("allNumber:  " + allNumber);
							number10H = ParseMessageMagstripe(allNumber, out allData).ToString();
							allData = number10H;
							AccessUtils.AccessUtils.Log.Info("+++++ Magstripe +++++");
						}
						catch
						{
							AccessUtils.AccessUtils.Log.Info("return");
							return;
						}
                    }
                    else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.Barcode)
                    {
                        try
                        {
							AccessUtils.AccessUtils.Log.Info("***** Barcode *****");
                            // After the prefix is removed, ParseBarcode drops a leading "F" and
                            // keeps at most 13 characters.
                            allNumber = Track.Remove(0,1);
                            number10H = ParseBarcode(allNumber);
                            allData = number10H;
                        }
						catch
						{
							AccessUtils.AccessUtils.Log.Info("return");
							return;
						}
					}
					
                    else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.HID)
					{
						try
						{
							AccessUtils.AccessUtils.Log.Info("***** RFID_H10302 *****");
                            // The digits after the prefix are read as decimal text, but
                            // ConvertOctalToH10302 then treats each digit as an octal digit.
                            allNumber = Track.Remove(0, 1);

                            long received = Convert.ToInt64(allNumber);

                            number10H = ConvertOctalToH10302(received).ToString();
                            allData = number10H;

                            AccessUtils.AccessUtils.Log.Debug("KimaldiConnector - Tag Number: "+ number10H);
						}
						catch
						{
							AccessUtils.AccessUtils.Log.Info("return");
							return;
						}
					}
					else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.MifarePromag)
                    {
                        try
                        {
							AccessUtils.AccessUtils.Log.Info("***** RFID_Mifare_Promag *****");
                            // Same bit work as the UART MifarePromag branch, except the input is
                            // the decimal text after the prefix rather than hex: low 24 bits
                            // shifted left by 8, plus 136. Fewer than 24 bits makes Substring
                            // throw and the track is dropped.
                            allNumber = Track.Remove(0, 1);
                            long data = Convert.ToInt64(allNumber);

                            string binaryCode = Convert.ToString(data, 2);
                            string slicedBinaryCode = binaryCode.Substring(binaryCode.Length - 24);

                            string parsedCode = string.Concat(slicedBinaryCode, "10001000");
                            number10H = Convert.ToInt64(parsedCode, 2).ToString();
                            allData = number10H;

                        }
						catch
						{
							AccessUtils.AccessUtils.Log.Info("return");
							return;
						}
					}
					else
					{
						// Reader types without track decoding drop the track with no event.
						AccessUtils.AccessUtils.Log.Info("None reader return");
						return;
					}
				}
				catch(Exception err)
				{
					// Dumps the intermediate values for diagnosis; execution then falls through
					// and the event is still raised with them.
					AccessUtils.AccessUtils.Log.Info("error _kimaldiControl_OnTrack", err);
					AccessUtils.AccessUtils.Log.Info("allNumber:  "+ allNumber);
					AccessUtils.AccessUtils.Log.Info("number10H:  "+ number10H);
					AccessUtils.AccessUtils.Log.Info("allData:  " + allData);
					AccessUtils.AccessUtils.Log.Info("Track:  " + Track);
				}
				// Sent for every track that did not return early, with the reporting idDevice and
				// the connector's own _idDevice.
				CardVerifyKimaldi(this, new CardVerifyKimaldiEventArgs(idDevice, _name, _ip, doorType, number10H, allData, _idDevice));
			}
			catch(Exception err)
			{
				AccessUtils.AccessUtils.Log.Info("error _kimaldiControl_OnTrack 2", err);
			}
		}
		
		/// <summary>
		/// Truncates the text at the first '=' if there is one, parses the rest as a decimal long
		/// and returns it, with allData set to the upper-case hex form. Example: "1234=5678" has
		/// '=' at index 4, len 5 is removed leaving "1234", so the result is 1234 and allData is
		/// "4D2". Non-numeric text throws to the caller.
		/// </summary>
		private long ParseMessageMagstripe(string dataFromReader, out string allData)
		{
			long number = -1;
			int indexEquals = dataFromReader.IndexOf('=');

			AccessUtils.AccessUtils.Log.Info("***ParseMessageMagstripe***");

			if(indexEquals != -1)
			{
				int len = dataFromReader.Length - indexEquals;

				AccessUtils.AccessUtils.Log.Info("len   " + len.ToString());

				dataFromReader = dataFromReader.Remove(indexEquals, len);
			}
			AccessUtils.AccessUtils.Log.Info("end if");
			number = Convert.ToInt64(dataFromReader);
			AccessUtils.AccessUtils.Log.Info("number10H   " + number.ToString());

			allData = number.ToString("X");

			AccessUtils.AccessUtils.Log.Info("+++ParseMessageMagstripe+++");

			return number;
		}
        
        /// <summary>
        /// Reads the decimal digits of the number as octal digits, expands each to three bits, fits
        /// the bit string to 37 bits, then drops the first and last bit and parses the remaining 35
        /// bits. Example: 17 gives "001" + "111" = "001111", padded with leading zeros to 37 bits;
        /// removing the first bit (a zero) and the last bit (a 1) leaves a string ending "00111",
        /// so the result is 7.
        /// </summary>
        private long ConvertOctalToH10302(long numberFromReader)
        {
            System.Text.StringBuilder arrayOfBinaryBlocks = new System.Text.StringBuilder();

            string convRawCode = string.Empty;

            string octalString = Convert.ToString(numberFromReader);
            for (int i = 0; i < octalString.Length; i++)
            {
                // Each decimal digit of the number is read on its own as the next octal digit.
                int number = int.Parse(octalString[i].ToString());
                convRawCode = Get3BitString(number);
                arrayOfBinaryBlocks.Append(convRawCode);
            }

            
            // Longer strings keep only the rightmost 37 bits.
            if (arrayOfBinaryBlocks.Length > 37)
                arrayOfBinaryBlocks.Remove(0, arrayOfBinaryBlocks.Length - 37);

            // Shorter strings are padded with leading zeros so the two removals below always cut
            // the outer bits of a 37-bit frame.
            if (arrayOfBinaryBlocks.Length < 37)
            {
                int len = 37 - arrayOfBinaryBlocks.Length;
                for (int i = 0; i < len; i++)
                {
                    arrayOfBinaryBlocks.Insert(0, '0');
                }
            }

            arrayOfBinaryBlocks.Remove(0, 1);
            arrayOfBinaryBlocks.Remove(arrayOfBinaryBlocks.Length - 1, 1);
          
            // 35 bits always fit in a long, so this parse cannot overflow.
            long resp = Convert.ToInt64(arrayOfBinaryBlocks.ToString(), 2);

            return resp;
        }
        
        /// <summary>
        /// Binary form of the number, left-padded with zeros to at least three characters. Example:
        /// 5 gives "101" and 2 gives "10", padded to "010".
        /// </summary>
        private string Get3BitString(int number)
        {
            System.Text.StringBuilder strNumber = new System.Text.StringBuilder();
            strNumber.Append(Convert.ToString(number, 2));
            if (strNumber.Length < 3)
            {
                int len = 3 - strNumber.Length;
                for (int i = 0; i < len; i++)
                {
                    strNumber.Insert(0, '0');
                }
            }

            return strNumber.ToString();

        }

        /// <summary>
        /// Parses the text as a decimal long, left-pads its upper-case hex form to ten digits, then
        /// skips (int)_cardType leading digits and parses the rest as hex. Example: 4660 is "1234",
        /// padded to "0000001234"; if _cardType cast to 4, "001234" is left, giving 4660.
        /// versionCode and customerCode are only logged.
        /// </summary>
        private long ParseMessageTTL_Data10H(string dataFromReader, out string allData)
        {
            string def = string.Empty;
            string versionCode = string.Empty;
            string customerCode = string.Empty;

            AccessUtils.AccessUtils.Log.Info("dataFromReader: "+dataFromReader);
            long number = Convert.ToInt64(dataFromReader);
            AccessUtils.AccessUtils.Log.Info("number: "+number.ToString());
            allData = number.ToString("X");
            AccessUtils.AccessUtils.Log.Info("allData : " + allData);
            if (allData.Length < 10)
            {
                for (int i = 10 - allData.Length; i > 0; i--)
                {
                    allData = "0" + allData;
                }

            }
            versionCode = allData.Substring(0, 1);
            AccessUtils.AccessUtils.Log.Info("versionCode: "+versionCode);
            customerCode = allData.Substring(1, 1);
            AccessUtils.AccessUtils.Log.Info("customerCode: "+customerCode);
            def = allData.Substring((int)_cardType);
            
            return long.Parse(def, System.Globalization.NumberStyles.HexNumber);
        }
        
        /// <summary>
        /// Takes ten characters starting after the first character as hex text in allData, skips
        /// (int)_cardType leading digits and parses the rest. Example: "X0A00001234YY" gives
        /// allData "0A00001234"; with an offset of 4 the rest is "001234", which is 4660. A short
        /// frame or bad hex returns 0 with allData "0" and logs the error instead of throwing.
        /// </summary>
        private long ParseMessageRS232_Data10H(string dataFromReader, out string allData)
        {
            string def = string.Empty;
            string versionCode = string.Empty;
            string customerCode = string.Empty;
            string priCode = string.Empty;
            string secCode = string.Empty;

            allData = "0";
            long number = 0;
            try
            {
                allData = dataFromReader.Substring(1, 10);
                priCode = allData.Substring(0, 1);
                secCode = allData.Substring(1, 1);
                def = allData.Substring((int)_cardType);
                number = long.Parse(def, System.Globalization.NumberStyles.HexNumber);
            }
            catch (Exception ex)
            {
                number = 0;
                allData = "0";
                this.LogMessage("error on ParseMessageRS232_Data10HMifare!! ", ex);

            }

            return number;
        }

        /// <summary>
        /// Drops the first character and the last three, then reads what remains as hex. Example:
        /// "X1A2B3CS" has length 8, Substring(1, 4) is "1A2B", giving 6699. A frame too short to
        /// cut or not hex returns 0 and logs the error instead of throwing.
        /// </summary>
        private long ParseMessageRS232_Data10HMifare(string dataFromReader)
        {
            string def = "0";
            long number = 0;
            LogMessage("received data from RS232 reader : " + dataFromReader);
            try
            {
                def = dataFromReader.Substring(1, dataFromReader.Length - 4);
                number = long.Parse(def, System.Globalization.NumberStyles.HexNumber);
            }
            catch (Exception ex)
            {
                def = "0";
                number = 0;
                this.LogMessage("error on ParseMessageRS232_Data10HMifare!! ", ex);

            }

            return number;
        }

        /// <summary>
        /// Only records 0 for the node's idDevice in _nodeTimeOutResults and logs the event; it
        /// does not change Connected. A node not in _kspIdDevRelations is stored under "0", the
        /// fallback of GetIdDevice.
        /// </summary>
        private void _kimaldiControl_NodeTimeOutUDP(byte uiAppId, byte uiNodeId)
        {
            AccessUtils.AccessUtils.Log.Warn("NodeTimeOut on device node : " + uiAppId.ToString() + "." + uiNodeId.ToString());
            int res;
            res = 0;
            AccessUtils.AccessUtils.Log.Info("result SetUpBIOMAX2(" + uiAppId.ToString() + "." + uiNodeId.ToString() + ") :" + res.ToString());
            _nodeTimeOutResults[GetIdDevice(uiAppId, uiNodeId)] = res;
        }

		/// <summary>
		/// TCP time-out marks the connector as disconnected; the next ping tick then tries to
		/// rebuild the link.
		/// </summary>
		internal void _kimaldiControl_NodeTimeOut()
		{
            try
            {
                LogMessage("NodeTimeOut on device node : " + IdDevice);
                Connected = false;
            }
            catch (Exception err)
            {
                LogMessage("NodeTimeOut on device node error: " + IdDevice, err);
            }
		}

		/// <summary>
		/// Funcion que devuelve la constante PortRemote
		/// </summary>
		/// <returns>1001</returns>
		private int RemotePort()
		{
			// Passed to OpenPortTCP together with LocalPort; UDP mode opens port 6001 instead.
			return 1001;
		}

		/// <summary>
		/// Funcion que devuelve la constante PortLocal
		/// </summary>
		/// <returns>0</returns>
		private int LocalPort()
		{
			// Passed as the local port to OpenPortTCP.
			return 0;
		}		
			
		#endregion

		#region Connections, unlock and restart

		/// <summary>
		/// Funcion que conecta via ethernet el device y lo deja listo para cualquier tarea
		/// </summary>
		/// <returns>si se pudo conectar o no</returns>
		public override bool ConnectEthernet()
		{
			// Starts at false so any failure below leaves the method returning false. The order
			// matters: open the port, attach event handlers, set the nodes to FreeRun, then
			// restart the ping timer.
			_connected = false;
			try
			{
                LogMessage("Try connect device ip : " + _ip);

                if(_kimaldiUdpCommunication)
                    _result = _kimaldiControlUDP.OpenPortUDP(_ip, 6001);
                else
				    _result = _kimaldiControl.OpenPortTCP(_ip, RemotePort(), LocalPort());
                
				// A non-success open aborts before any handlers are attached; the catch records
				// ErrorConnecting and raises ErrorConnectingDevice.
				if(_result != (byte)DeviceResult.Success)
				{
					throw new Exception("Error Code Open Port : "+_result.ToString());
				}
                LogMessage("open port ip : " + _ip + " result : " + _result.ToString());


                // Collects one setup result per node, which ExistsErrorsInAll then judges as a
                // whole.
                ArrayList results = new ArrayList();

                if (_kimaldiUdpCommunication)
                {

                    // Each handler is removed before it is added, so reconnecting on the same
                    // control instance does not attach it twice or deliver each event twice.
                    _kimaldiControlUDP.AnsInputUART -= new BioKSP.AnsInputUARTEventHandler(_kimaldiControl_AnsInputUARTUDP);
                    _kimaldiControlUDP.AnsInputUART += new BioKSP.AnsInputUARTEventHandler(_kimaldiControl_AnsInputUARTUDP);
                    _kimaldiControlUDP.OnTrack -= new BioKSP.OnTrackEventHandler(_kimaldiControl_OnTrackUDP);
                    _kimaldiControlUDP.OnTrack += new BioKSP.OnTrackEventHandler(_kimaldiControl_OnTrackUDP);
                    _kimaldiControlUDP.NodeTimeOut -= new BioKSP.NodeTimeOutEventHandler(_kimaldiControl_NodeTimeOutUDP);
                    _kimaldiControlUDP.NodeTimeOut += new BioKSP.NodeTimeOutEventHandler(_kimaldiControl_NodeTimeOutUDP);
                    _kimaldiControlUDP.OnDigitalInput -= new BioKSP.OnDigitalInputEventHandler(_kimaldiControl_OnDigitalInputUDP);
                    _kimaldiControlUDP.OnDigitalInput += new BioKSP.OnDigitalInputEventHandler(_kimaldiControl_OnDigitalInputUDP);
                    _kimaldiControlUDP.AnsHotReset -= new BioKSP.AnsHotResetEventHandler(_kimaldiControl_AnsHotResetUDP);
                    _kimaldiControlUDP.AnsHotReset += new BioKSP.AnsHotResetEventHandler(_kimaldiControl_AnsHotResetUDP);

                    // Every configured node is set to FreeRun on the one UDP port; a node that
                    // fails here does not block the others.
                    foreach (string idDevice in _kspIdDevRelations.Keys)
                    {
                        KSPAdress kspCfg = (KSPAdress)_kspIdDevRelations[idDevice];
                        int result = _kimaldiControlUDP.SetUpBIOMAX2(kspCfg.AppId, kspCfg.NodeId, (byte)KimaldiMode.FreeRun, "");
                        LogMessage("result SetUpBIOMAX2 " + kspCfg.AppId.ToString() + "." + kspCfg.NodeId.ToString() + " = " + result.ToString());
                        results.Add(result);
                    }
                }
                else
                {
                    // Same remove-then-add pattern for the TCP control, which also reports socket
                    // closure through TCPClose.
                    _kimaldiControl.AnsInputUART -= new BioNet.AnsInputUARTEventHandler(_kimaldiControl_AnsInputUART);
                    _kimaldiControl.AnsInputUART += new BioNet.AnsInputUARTEventHandler(_kimaldiControl_AnsInputUART);
                    _kimaldiControl.OnTrack -= new BioNet.OnTrackEventHandler(_kimaldiControl_OnTrack);
                    _kimaldiControl.OnTrack += new BioNet.OnTrackEventHandler(_kimaldiControl_OnTrack);
                    _kimaldiControl.NodeTimeOut -= new BioNet.NodeTimeOutEventHandler(_kimaldiControl_NodeTimeOut);
                    _kimaldiControl.NodeTimeOut += new BioNet.NodeTimeOutEventHandler(_kimaldiControl_NodeTimeOut);
                    _kimaldiControl.OnDigitalInput -= new BioNet.OnDigitalInputEventHandler(_kimaldiControl_OnDigitalInput);
                    _kimaldiControl.OnDigitalInput += new BioNet.OnDigitalInputEventHandler(_kimaldiControl_OnDigitalInput);
                    _kimaldiControl.AnsHotReset -= new BioNet.AnsHotResetEventHandler(_kimaldiControl_AnsHotReset);
                    _kimaldiControl.AnsHotReset += new BioNet.AnsHotResetEventHandler(_kimaldiControl_AnsHotReset);
                    _kimaldiControl.TCPClose -= new EventHandler(_kimaldiControl_TCPClose);
                    _kimaldiControl.TCPClose += new EventHandler(_kimaldiControl_TCPClose);

                    // TCP has a single node, so the list holds one result and a failure there
                    // fails the whole connection.
                    results.Add(_kimaldiControl.SetUpBiomax2((byte)KimaldiMode.FreeRun));
                }

                // The connection is abandoned only when every node failed setup; the port is
                // closed first so a later ConnectEthernet can reopen it.
                if (ExistsErrorsInAll(results))
				{
                    if (_kimaldiUdpCommunication)
                        _kimaldiControlUDP.ClosePort();
                    else
					    _kimaldiControl.ClosePort();
                    throw new Exception("Error Code Setup BioMax : " + _result.ToString());
				}

                // Stop and Start make the first ping fall a full interval after a successful
                // connect.
                _kimaldiPing.Stop();
                _kimaldiPing.Start();
                _connected = true;
            }
			catch (Exception ex)
			{
				// The exception message and source are appended to the standard error text before
				// the error event is raised.
				_lastError = LastError.ErrorConnecting;
				_lastErrorString = GetStringFromLastError() + "\n"+ ex.Message + "\nSource : "+ ex.Source;
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
			}
			return _connected;
		}

        /// <summary>
        /// True only when every result is neither 0 nor 10; one acceptable node makes the whole
        /// setup pass. Example: [0, 5] has 1 failure of 2 and returns false, while [5, 7] returns
        /// true. An empty list returns true because 0 &gt;= 0, and any exception returns false.
        /// </summary>
        private bool ExistsErrorsInAll(ArrayList results)
        {
            try
            {
                int noErrors = 0;
                for (int i = 0; i < results.Count; i++)
                {
                    if ((Convert.ToInt32(results[i]) != 0) && (Convert.ToInt32(results[i]) != 10))
                        noErrors++;
                }
                if (noErrors >= results.Count)
                    return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Same rule over a Hashtable's values: true only when every value is neither 0 nor 10. An
        /// empty table returns true, and a value that is not an int makes the cast throw, which
        /// returns false.
        /// </summary>
        private bool ExistsErrorsInAll(Hashtable results)
        {
            try
            {
                int noErrors = 0;
                foreach (int res in results.Values)
                {
                    if ((res != 0) && (res != 10))
                        noErrors++;
                }
                if (noErrors >= results.Count)
                    return true;
            }
            catch { }

            return false;
        }

		/// <summary>
		/// Funcion que desconecta el device ethernet
		/// </summary>
		/// <returns>si se pudo desconectar o no</returns>
		public override bool Disconnect()
		{
			// Closes whichever control the transport uses; any exception records
			// ErrorDisconecting, raises ErrorConnectingDevice and returns false.
			try
			{
                if (_kimaldiUdpCommunication)
                    _kimaldiControlUDP.ClosePort();
                else
				    _kimaldiControl.ClosePort();
				_connected = false;
				return true;
			}
			catch (Exception)
			{
				_lastError = LastError.ErrorDisconecting;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		/// <summary>
		/// Funcion que reinicia el lector
		/// </summary>
		/// <returns>si se pudo reiniciar o no</returns>
		public override bool Restart(string idDevices)
		{
			// The idDevice must be in _kspIdDevRelations even over TCP, where HotReset takes no
			// node address. A non-success status throws to the catch, which raises
			// ErrorConnectingDevice and returns false; an unknown id only logs a warning and
			// returns false. Success here only means the command was accepted; the device reports
			// back through AnsHotReset.
			try
			{
                if (_kspIdDevRelations.ContainsKey(idDevices))
                {
                    KSPAdress kspCfg = (KSPAdress)_kspIdDevRelations[idDevices];
                
                    if(_kimaldiUdpCommunication)
                        _result = _kimaldiControlUDP.HotReset(kspCfg.AppId, kspCfg.NodeId);
                    else
                        _result = _kimaldiControl.HotReset();

                    if (_result != (byte)DeviceResult.Success)
                    {
                        throw new Exception();
                    }
                    return true;
                }
                else
                {
                    AccessUtils.AccessUtils.Log.Warn("_kspIdDevRelations dont contain idDevices : " + idDevices);
                }
                return false;
            }
			catch (Exception)
			{
				_lastError = LastError.ErrorRestarting;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		// Cambio de la puerta y con el tiempo
		public override bool UnlockDoor(string idDevices, int delay, int doorNumber, bool manualClosing)
		{
			// Always uses the timer-restarting path; manualClosing is passed through.
			return PerformUnlockDoor(idDevices, delay, doorNumber, true, manualClosing);
		}

		/// <summary>
		/// Lockea temporalmente el device
		/// </summary>
		/// <param name="delay">cuanto tiempo estará bloqueado</param>
		/// <param name="doorNumber">que puerta desea bloquear</param>
		/// <returns>si se pudo bloquear o no</returns>
		private bool PerformUnlockDoor(string idDevices, int delay, int doorNumber, bool initTimers, bool manualClosing)
		{
			// doorNumber -1 returns false with no error recorded. Otherwise the door must be 1 to
			// 4 and the delay 0 to 255, because both are converted to bytes, and the door is sent
			// zero-based. Failures set ErrorWritingToDevice and are logged but do not raise
			// ErrorConnectingDevice.
			try
			{
                LogMessage("Going unlock door number : "+doorNumber.ToString()+" initTimer : "+initTimers.ToString()+" delay "+delay.ToString());

				if (doorNumber != -1)
				{
					if(doorNumber > 4 || doorNumber < 1)
					{
						throw new Exception();
					}

					if(delay > 255 || delay < 0)
					{
						throw new Exception();
					}

					// Converts to the zero-based relay index, so door 1 drives relay 0.
					doorNumber = doorNumber - 1;

                    if (_kspIdDevRelations.ContainsKey(idDevices))
                    {
                        // The ping timer is held while the relay command runs and restarted on
                        // every exit, so the next link test comes a full interval after the last
                        // command.
                        _kimaldiPing.Stop();
                        KSPAdress kspCfg = (KSPAdress)_kspIdDevRelations[idDevices];
                        if (_kimaldiUdpCommunication)
                            _result = _kimaldiControlUDP.ActivateRelay(kspCfg.AppId, kspCfg.NodeId, Convert.ToByte(doorNumber), Convert.ToByte(delay));
                        else
                            _result = _kimaldiControl.ActivateRelay(Convert.ToByte(doorNumber), Convert.ToByte(delay));

                        LogMessage("$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$Activated relay : " + doorNumber.ToString() + " and delay " + delay.ToString() + " result : " + _result.ToString());
                        if (_result != (byte)DeviceResult.Success)
                        {
                            _kimaldiPing.Stop();
                            _kimaldiPing.Start();
                            throw new Exception();
                        }
                        _kimaldiPing.Stop();
                        _kimaldiPing.Start();
                        return true;
                    }
                    else
                    {
                        AccessUtils.AccessUtils.Log.Warn("_kspIdDevRelations dont contain idDevice :" + idDevices);
                    }

                    // The idDevice has no KSPAdress entry, so nothing is sent; this is reported as
                    // false without setting the last error.
                    return false;
				}

				return false;
			}
			catch
			{
                _kimaldiPing.Stop();
                _kimaldiPing.Start();
				_lastError = LastError.ErrorWritingToDevice;
				_lastErrorString = GetStringFromLastError();
                LogMessage(_lastErrorString);
				return false;
			}
		}

        /// <summary>
        /// Lockea temporalmente el device
        /// </summary>
        /// <param name="delay">cuanto tiempo estará bloqueado</param>
        /// <param name="doorNumber">que puerta desea bloquear</param>
        /// <returns>si se pudo bloquear o no</returns>
        private bool ForceUnlockDoor(string idDevices, int delay, int doorNumber)
        {
            // Makes the same range checks and relay call as PerformUnlockDoor, with the same
            // zero-based conversion and timer handling; only the log text differs.
            try
            {
                LogMessage("Going FORCE unlock door number : " + doorNumber.ToString() + " initTimer : delay " + delay.ToString());

                if (doorNumber != -1)
                {
                    if (doorNumber > 4 || doorNumber < 1)
                    {
                        throw new Exception();
                    }

                    if (delay > 255 || delay < 0)
                    {
                        throw new Exception();
                    }

                    doorNumber = doorNumber - 1;

                    if (_kspIdDevRelations.ContainsKey(idDevices))
                    {
                        _kimaldiPing.Stop();
                        KSPAdress kspCfg = (KSPAdress)_kspIdDevRelations[idDevices];
                        if (_kimaldiUdpCommunication)
                            _result = _kimaldiControlUDP.ActivateRelay(kspCfg.AppId, kspCfg.NodeId, Convert.ToByte(doorNumber), Convert.ToByte(delay));
                        else
                            _result = _kimaldiControl.ActivateRelay(Convert.ToByte(doorNumber), Convert.ToByte(delay));

                        LogMessage("################################# Activated relay : " + doorNumber.ToString() + " and delay " + delay.ToString() + " result : " + _result.ToString());
                        if (_result != (byte)DeviceResult.Success)
                        {
                            _kimaldiPing.Stop();
                            _kimaldiPing.Start();
                            throw new Exception();
                        }
                        _kimaldiPing.Stop();
                        _kimaldiPing.Start();
                        return true;
                    }
                    else
                    {
                        AccessUtils.AccessUtils.Log.Warn("_kspIdDevRelations dont contain idDevice :" + idDevices);
                    }
                    return false;

                }

                return false;
            }
            catch
            {
                _kimaldiPing.Stop();
                _kimaldiPing.Start();
                _lastError = LastError.ErrorWritingToDevice;
                _lastErrorString = GetStringFromLastError();
                LogMessage(_lastErrorString);
                return false;
            }
        } 
		#endregion	

		#region Finger Method
        #region BioMax2 methods

        /// <summary>
        /// Linear search of _kspIdDevRelations for the matching AppId and NodeId pair. The first
        /// match wins; when none matches, the miss is logged and "0" is returned, so events from
        /// unknown nodes are attributed to id "0".
        /// </summary>
        private string GetIdDevice(byte appId, byte nodeId)
        {
            foreach (string idDevice in _kspIdDevRelations.Keys)
            {
                KSPAdress kspConfig = (KSPAdress)_kspIdDevRelations[idDevice];
                if ((kspConfig.AppId == appId) && (kspConfig.NodeId == nodeId))
                    return idDevice;
            }

            LogMessage("unable to get idDevice for appid : " + appId.ToString() + " nodeid : " + nodeId.ToString());
            return "0";
        }

        #region Timers

        /// <summary>
        /// Runs on a timer thread every interval. In UDP mode it only logs. In TCP mode
        /// TestNodeLink returning 0 marks the connector connected; any other value clears crash
        /// info, closes the port, replaces _kimaldiControl with a new BioNet and calls
        /// ConnectEthernet, which wires the handlers to the new instance. Exceptions are logged so
        /// the timer keeps running.
        /// </summary>
        private void _kimaldiPing_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                LogMessage("Ping " + IdDevice);

                int res = 0;
                if (_kimaldiUdpCommunication)
                {

                }
                else
                {

                    res = _kimaldiControl.TestNodeLink();
                    if (res == 0)
                    {
                        LogMessage("Ping " + IdDevice + " connected");
                        Connected = true;
                    }
                    else
                    {
                        LogMessage("Ping " + IdDevice + " disconnected");
                        this.Connected = false;

                        LogMessage("Ping " + IdDevice + " try cleanning");
                        byte res1 = _kimaldiControl.ClearCrashInfo();
                        byte res2 = _kimaldiControl.ClosePort();
                        LogMessage("Ping " + IdDevice + " try to connect " + res1.ToString() + " " + res2.ToString());
                        // A new instance is required because ConnectEthernet wires handlers to
                        // whatever _kimaldiControl holds when it runs.
                        _kimaldiControl = new BioNet();
                        bool connRes = ConnectEthernet();
                        if (connRes)
                        {
                            LogMessage("Ping " + IdDevice + " disconnected, reconnected");
                            Connected = true;
                        }
                        else
                        {
                            LogMessage("Ping " + IdDevice + " disconnected, not reconnected: " + connRes.ToString());
                            Connected = false;
                        }

                    }
                }
            }
            catch (Exception err)
            {
                LogMessage("error on _kimaldiPing_Elapsed ", err);
            }

        }
        #endregion

        #endregion

        /// <summary>
        /// One entry per idDevice, each starting at 0; the ContainsKey check skips duplicate keys.
        /// </summary>
        private Hashtable BuildNodeTimeOutResults(Hashtable kspRelations)
        {
            Hashtable res = new Hashtable();

            foreach (string idDevice in kspRelations.Keys)
            {
                if (!res.ContainsKey(idDevice))
                    res.Add(idDevice, 0);
            }
            return res;
        }

        /// <summary>
        /// Sets every entry back to 0; any exception while iterating is logged rather than thrown.
        /// </summary>
        private void ResetNodeTimeOutResults()
        {
            try
            {
                foreach (int idDevice in _nodeTimeOutResults.Keys)
                {
                    _nodeTimeOutResults[idDevice] = 0;
                }
            }
            catch (Exception err)
            {
                LogMessage("Error reseting NodeTimeOuts ", err);
            }
        }

		/// <summary>
		/// Not available on this device: throwing straight into the catch records ErrorConnecting,
		/// raises ErrorConnectingDevice and returns an empty string.
		/// </summary>
		public override string ReadFingerPrint()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorConnecting;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return string.Empty;
			}
		}

		/// <summary>
		/// Same error path; callers get an empty DataTable, never null.
		/// </summary>
		public override DataTable ReadFingerPrintZKUSBv10()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorConnecting;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return new DataTable();
			}
		}

		/// <summary>
		/// Sets a relay on or off instead of pulsing it. doorNumber -1 returns false silently;
		/// otherwise the door must be 1 to 4 and is sent zero-based. The ping timer is stopped
		/// during the call and restarted on every exit. A failure sets ErrorWritingToDevice and
		/// logs it without raising ErrorConnectingDevice.
		/// </summary>
		public override bool SwitchRelay(string idDevice, int doorNumber, bool activate)
		{
			try
			{
                LogMessage("Going switch " + activate.ToString() + " door number : " + doorNumber.ToString());
                if (doorNumber != -1)
                {
                    if (doorNumber > 4 || doorNumber < 1)
                    {
                        throw new Exception();
                    }

                    doorNumber -= 1;

                    if (_kspIdDevRelations.ContainsKey(idDevice))
                    {
                        _kimaldiPing.Stop();
                        KSPAdress kspCfg = (KSPAdress)_kspIdDevRelations[idDevice];
                        if (_kimaldiUdpCommunication)
                            _result = _kimaldiControlUDP.SwitchRelay(kspCfg.AppId, kspCfg.NodeId, Convert.ToByte(doorNumber), activate);
                        else
                            _result = _kimaldiControl.SwitchRelay(Convert.ToByte(doorNumber), activate);

                        LogMessage("Switched relay : " + doorNumber.ToString() + " " + activate.ToString() + " with result : " + _result.ToString());
                        if (_result != (byte)DeviceResult.Success)
                        {
                            _kimaldiPing.Stop();
                            _kimaldiPing.Start();
                            throw new Exception();
                        }
                        _kimaldiPing.Stop();
                        _kimaldiPing.Start();
                        return true;
                    }
                    else
                    {
                        AccessUtils.AccessUtils.Log.Warn("_kspIdDevRelations dont contain idDevice :" + idDevice);
                    }

                    return false;

                }

                return false;
            }
			catch
			{
                _kimaldiPing.Stop();
                _kimaldiPing.Start();

				_lastError = LastError.ErrorWritingToDevice;
				_lastErrorString = GetStringFromLastError();
                LogMessage(_lastErrorString);
				return false;
			}
		}

		#region No Compatibility on this Version

		/// <summary>
		/// No SDK to initialise for this device; the error event is raised and false returned.
		/// </summary>
		public override bool InitSDK()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
			
		}

		/// <summary>
		/// The error event fires, yet the method returns true, so a caller checking only the return
		/// value sees success.
		/// </summary>
		public override bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorBuffer;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

		
		/// <summary>
		/// Not supported here; records a generic error, raises the error event and returns false.
		/// </summary>
		public override bool RemoveIDFromHashTable(string key)
		{
			try
			{
				throw new Exception();
			}
			catch(Exception )
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		/// <summary>
		/// No firmware query here; the error event is raised and an empty string returned.
		/// </summary>
		public override string FirmwareVersion()
		{
			try
			{
				throw new Exception();
			}
			catch(Exception )
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return string.Empty;
			}
		}

		/// <summary>
		/// The device clock is not set here; the error event is raised and false returned.
		/// </summary>
		public override bool SetDeviceTime(int timeZoneGMT)
		{
			try
			{
				throw new Exception();
			}
			catch(Exception )
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

        public override bool StartRealTimeReads()
        {
            // Events flow as soon as ConnectEthernet attaches handlers, so starting real-time
            // reads only reports true.
            return true;
        }

		public override bool StopRealTimeReads()
		{
			// Likewise reports true without detaching anything; events keep arriving.
			return true;
		}
		

		/// <summary>
		/// Serial connections are not supported; the error event is raised and false returned.
		/// </summary>
		public override bool ConnectCOM()
		{
			try
			{
				throw new Exception();
			}
			catch(Exception )
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}
		
		public override bool CancelOperation()
		{
			// Raises the error event and returns false.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
			
		}
		
		public override bool StartIdentifyMode()
		{
			// Raises the error event and returns false.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool StartEnroll(int userId, int fingerID)
		{
			// Enrolment is not supported; raises the error event and returns false.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		
		}
		
		
		public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword)
		{
			// Raises the error event and returns false.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		
		}
		
		public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
		{
			// Same as the overload without template bytes: error event, then false.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		
		}

        public override bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length)
        {
            // Faces are not stored here; raises the error event and returns false.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }

        }

        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime)
		{
			// Raises the error event but returns true, so callers looking only at the result treat
			// the user as written.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
        {
            // Same as the shorter overload: error event, then true.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

		public override DataTable GetUserInfo(int dwEnrollNumber)
		{
			// Raises the error event and returns null, so callers must check for null.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return null;
			}
		}

		public override DataTable GetAllUserInfo()
		{
			// Raises the error event and returns null.
			try
			{
				throw new Exception();

			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return null;
			}
		}

        public override DataTable GetAllUserInfo(bool getFingerPrints, bool getFaces, bool getPalm)
        {
            // Unlike the parameterless overload, it returns the empty user-information table from
            // GenerateUserInformationTable, so callers get a table with columns rather than null.
            try
            {
                throw new Exception();

            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return AccessUtils.AccessUtils.GenerateUserInformationTable();
            }
        }

		public override int GetDeviceInfo(int dwInfo)
		{
			// Raises the error event and returns -1.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return -1;
			}
			
		}

		/// <summary>
		/// Raises the error event and returns false.
		/// </summary>
		public override bool Beep(int delayMS)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool PlaySound(int index)
		{
			// Does nothing and returns true; the catch cannot be reached.
			try
			{
				return true;
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool ClearLCD()
		{
			// Does nothing and returns true.
			try
			{
				return true;
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool WriteToLCD(int row, int col, string text)
		{
			// Does nothing and returns true; row, column and text are ignored.
			try
			{
				return true;
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

        public override string ProductCode()
        {
            // Raises the error event and returns an empty string.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return string.Empty;
            }
        }

		public override int GetDeviceStatus(int dwInfo)
		{
			// Raises the error event and returns -1.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return -1;
			}
		}

		public override DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate)
		{
			// Raises the error event and returns null; GetNewRecords relies on this call for its
			// own return value.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return null;
			}
		}

		public override bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber)
		{
			// Reports success without contacting the device.
			return true;
		}

		public override DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber)
		{
			// Raises the error event and returns null.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return null;
			}
		}

		public override bool ClearAdministrators()
		{
			// Raises the error event and returns false.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate)
		{
			// Raises the error event and returns false.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool ClearAllData()
		{
			// Raises the error event and returns false.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool EnableDevice(bool enable)
		{
			// Reports success without contacting the device, whatever enable is.
			try
			{
				return true;
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override void SetCardNumber(int index, uint cardNumber)
		{
			// Raises the error event; there is no return value to check.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
			}
		}

        public override bool RefreshData()
        {
            // Raises the error event and returns false.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool ReleaseMovimentsOnBuffer()
        {
            // Raises the error event and returns false.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds)
        {
            // Raises the error event but returns true.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool EnableUser(int enrollNumber, bool enable)
        {
            // Raises the error event but returns true.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetUserGroup(int enrollNumber, string idGroup, int userGroup)
        {
            // Raises the error event but returns true.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetGroupTZ(int groupId, ArrayList timeZoneIds)
        {
            // Raises the error event but returns true.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone)
        {
            // Raises the error event but returns true.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates)
        {
            // Raises the error event but returns true.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup, byte[] faceTemplates)
        {
            // Same as the overload without scheduleGroup: error event, then true.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, string RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, DataTable dtFaces)
        {
            // Unlike the other two overloads, it returns true without raising the error event.
            return true;
        }

		public override DataTable GetNewRecords()
		{
			// After raising its own error event it calls GetGeneralLogData, which raises a second
			// one and returns null, so callers get null.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return GetGeneralLogData(false, DateTime.Now, DateTime.Now);
			}

		}
		
		public override bool Restart()
		{
			// The parameterless restart raises the error event but returns true; Restart(string)
			// is the one that resets a node.
			try
			{
				throw new Exception();
			}
			catch(Exception )
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

		public override bool UnlockDoor(int delay, int doorNumber)
		{
			// The overload without an idDevice raises the error event but returns true;
			// UnlockDoor(string, ...) drives the relay.
			try
			{
				throw new Exception();
			}
			catch(Exception )
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}
		
		public override bool ReadCard()
		{
			// Cards arrive by event here, so polling for one raises the error event and returns
			// false.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
			
		}

        public override bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3)
        {
            // Raises the error event but returns true.
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

		public override bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId)
		{
			// Raises the error event but returns true.
			try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
		}

        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint)
		{
			// Records ErrorConnecting rather than the generic error, raises the error event and
			// returns false.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorConnecting;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}
        #endregion

        /// <summary>
		/// Método para checar si está conextado el device
		/// </summary>
		/// <returns>True si está conectado</returns>
		public override bool CheckConnection()
		{
			// Returns true without checking; the link state is tracked by the ping timer and the
			// time-out handlers instead.
			return true;
		}

		public override string ReadTag()
		{
			// Raises the error event and returns an empty string.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return "";
			}
		}
		
		public override bool WriteTag(string tagNumber)
		{
			// Raises the error event and returns false.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}
		
		public override byte[] StartEnrollWithReturn(int userId, int fingerID)
		{
			// Raises the error event and returns null.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return null;
			}
		}

		public override string ReadCardWithReturn()
		{
			// Raises the error event and returns an empty string.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return "";
			}
		}

		public override string ReadSystemInfo()
		{
			// Raises the error event and returns an empty string.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return "";
			}
		}

		public override string ReadConfig()
		{
			// Raises the error event and returns an empty string.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.Error;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this,new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return "";
			}
		}

        public override bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            // Raises the error event but returns true.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
        {
            // Raises the error event but returns true.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool deleteInbioMultiCard(string index, string group)
        {
            // Raises the error event but returns true.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template)
        {
            // Raises the error event and returns false.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult)
        {
            // Set before the try because an out parameter must be assigned on every path,
            // including the catch.
            strResult = "";
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool SendInbioInformation()
        {
            // Reports success without sending anything.
            return true;
        }


        /// <summary>
        /// Dummy method. Sends a ScreenShot (png) to the folder passed as parameter.
        /// Returns the full route of the new file.
        /// </summary>
        public override string ScreenShot(string path)
        {
            // Returns an empty path; no file is written.
            return "";
        }

        #region Led Panel Specific Methods
        /// <summary>
        /// Dummy method, used for Led panel. 
        /// Sends a text to specific window. 
        /// </summary>
        public override bool SendTextLedPanel(int window, string text, string color, int font)
        {
            // Reports success without sending anything.
            return true;
        }

        /// <summary>
        /// Dummy method, used for Led panel. 
        /// Sends a text to specific window. Defining width and height of the window.
        /// </summary>
        public override bool SendStaticTextLedPanel(int window, string text, string color, int font, int width, int height)
        {
            // Reports success without sending anything.
            return true;
        }

        /// <summary>
        /// Dummy method, used for Led panel. 
        /// Sends a png to specific window. Defining width and height of the window.
        /// </summary>
        public override bool SendPictureLedPanel(int window, int width, int height, string picture)
        {
            // Reports success without sending anything.
            return true;
        }
        #endregion

        #region Suprema

        public override bool SupremaRemoveDoor()
        {
            // Returns true with no device call, as do the other overrides in this region.
            return true;
        }
        public override bool SupremaAddDoor(string doorName, int timeout, int relay, int doorPort, int doorSwitchType)
        {
            return true;
        }
        public override bool SupremaAuthConfig(string authMode, bool useServerMatching, bool useFullAccess, int authTimeout)
        {
            return true;
        }
        public override bool SupremSystemConfig(int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode, bool useAlphanumericID, int cameraFrequency, bool secureTamper)
        {
            return true;
        }
        public override bool ClearCountPeople()
        {
            return true;
        }


        #endregion

		#endregion
    }
}

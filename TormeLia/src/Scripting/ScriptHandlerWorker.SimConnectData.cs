/*
 * Handles the SimConnect replies that arrive at this worker window and turns them into cached
 * variable values, simulator requests and script runs. Client-data replies carry JSON batches of
 * L-variables, a PMDG data struct read field by field through reflection, or CDU screen structs
 * passed to the Stream… helpers. Sim-object replies first sync the numeric or string simvars, then
 * act on the request ID: weather lookups, test scripts, object creation, AI routes, or draining
 * the script queue. Shared state includes SimVarCache.LocalVariables and the command lists
 * createObjCmds and sendObjRouteCmds, each consumed from the front, one entry per matching reply.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Xml.XPath;
using Microsoft.FlightSimulator.SimConnect;
using Newtonsoft.Json;
using TormeLia.PMDG;
using TormeLia.Aerosoft;
using TormeLia.LeonardoSH;
using TormeLia.WebAPI.JSON;
using System.Runtime.ExceptionServices;

namespace TormeLia.Scripting
{
	/// <summary>
	/// Worker window that handles the data coming in from Simconnect.
	/// Also taking care of the checklists and the script queue.
	/// </summary>
	public partial class ScriptHandlerWorker : Window
	{

		/// <summary>
		/// Request IDs 10 to 19 that have an entry in cdaCounter are treated as L-variable batches,
		/// and every other ID goes through the switch. All exceptions are swallowed, so a bad reply
		/// leaves the cache as it was.
		/// </summary>
		private void Simconnect_OnRecvClientData(SimConnect sender, SIMCONNECT_RECV_CLIENT_DATA data)
		{
			try
			{
				// Both the range check and the cdaCounter key are needed, because an ID in 10 to
				// 19 with no counter entry falls through to the switch.
				if (data.dwRequestID >= 10 && data.dwRequestID <= 19 && cdaCounter.ContainsKey(data.dwRequestID))
				{
					try
					{
						// The struct carries a fixed-size byte buffer holding the JSON text as
						// ASCII, and Trim('\0') drops the null padding so the deserializer sees
						// only the text.
						caJsonStruct json = (caJsonStruct)data.dwData[0];
						String jsonData = Encoding.ASCII.GetString(json.json).Trim('\0');
						LVarCommObject jsonObject = JsonConvert.DeserializeObject<LVarCommObject>(jsonData);

						if (jsonObject != null)
						{
							if (jsonObject.HasLvars())
							{
								foreach (SimVar temp in jsonObject.GetLVars())
								{
									// Lookup order is the plain name first, then the same name
									// wrapped as "(SIMVAL:name)", and only if neither exists is a
									// new entry added under the plain name.
									if (SimVarCache.LocalVariables.ContainsKey(temp.var))
										SimVarCache.LocalVariables[temp.var].dVal = temp.value;
									else
									{
										// For example, an incoming var "XYZ" with no direct entry
										// is tried as "(SIMVAL:XYZ)" before a new entry is
										// created.
										String demoted = "(SIMVAL:" + temp.var + ")";
										if (SimVarCache.LocalVariables.ContainsKey(demoted))
											SimVarCache.LocalVariables[demoted].dVal = temp.value;
										else
											SimVarCache.LocalVariables.Add(temp.var, new LVarValue(temp.value));
									}
								}
								// cdaCounter holds the number of variables expected for this
								// request ID, and any count mismatch only raises the cdaImbalance
								// flag for other code to act on.
								if (jsonObject.lvars.Count != cdaCounter[data.dwRequestID])
									cdaImbalance = true;
							}
						}
					}
					catch
					{
					}
				}
				else
				{
					switch (data.dwRequestID)
					{
						// A reply that parses but reports no data sets ClearToWriteLvars, and a
						// reply that fails to parse leaves the flag untouched.
						case (uint)DATA_REQUESTS.READ_JSON_DATA_SET:
							try
							{
								caJsonStruct json = (caJsonStruct)data.dwData[0];
								String jsonData = Encoding.ASCII.GetString(json.json).Trim('\0');
								LVarCommObject jsonObject = JsonConvert.DeserializeObject<LVarCommObject>(jsonData);
								if (jsonObject != null && !jsonObject.HasData())
									ClearToWriteLvars = true;
							}
							catch
							{
							}
							break;
						case (uint)DATA_REQUESTS.READ_PMDG_DATA:
							// The reply is cast to the struct layout of the current PMDG type. For
							// a type not listed, pmdgStruct keeps its previous value and the loop
							// below reads from that.
							switch (currentPmdgType)
							{
								case PMDG_TYPE.B737NGX:
									pmdgStruct = (Pmdg737NGXEventList.PMDG_Datastruct)data.dwData[0];
									break;
								case PMDG_TYPE.B737NG3:
									pmdgStruct = (Pmdg737NG3EventList.PMDG_Datastruct)data.dwData[0];
									break;
								case PMDG_TYPE.B777X:
									pmdgStruct = (Pmdg777EventList.PMDG_Datastruct)data.dwData[0];
									break;
								case PMDG_TYPE.B747QOTS:
									pmdgStruct = (Pmdg747EventList.PMDG_Datastruct)data.dwData[0];
									break;
								case PMDG_TYPE.B737MSFS:
									pmdgStruct = (Pmdg737MSFSEventList.PMDG_Datastruct)data.dwData[0];
									break;
								case PMDG_TYPE.B777MSFS:
									pmdgStruct = (Pmdg777MSFSEventList.PMDG_Datastruct)data.dwData[0];
									break;
							}

							// Only cache keys of the form "(PMDG:Name)" or "(PMDG:Name[i])" are
							// refreshed. Values are assigned through existing keys, so the
							// collection is never added to or removed from during the loop.
							foreach (String key in SimVarCache.LocalVariables.Keys)
							{
								if (key.StartsWith("(PMDG:") && !key.Contains("reserved"))
								{
									try
									{
										// Substring(6, Length - 7) drops the 6-character "(PMDG:"
										// prefix and the closing bracket. For example,
										// "(PMDG:ENG_N1[1])" gives "ENG_N1[1]", which splits into
										// index 1 and field name "ENG_N1".
										String varName = key.Substring(6, key.Length - 7);//Remove PMDG prefix and brackets
										int varIndex = -1;
										if (varName.Contains("["))
										{
											varIndex = Int32.Parse(varName.Substring(varName.IndexOf("[") + 1, varName.IndexOf("]") - varName.IndexOf("[") - 1));
											varName = varName.Substring(0, varName.IndexOf("["));
										}
										// GetField(string) finds only public fields, so a key
										// naming anything else gets null and is skipped.
										System.Reflection.FieldInfo propInfo = pmdgStruct.GetType().GetField(varName);
										if (propInfo != null)
										{
											// An array field read without a bracketed index uses
											// varIndex -1, so GetValue throws, the catch skips the
											// key, and its cached value stays unchanged.
											if (propInfo.FieldType.IsArray)
											{
												System.Array pArray = (System.Array)propInfo.GetValue(pmdgStruct);
												if (pArray != null)
													SimVarCache.LocalVariables[key].dVal = Convert.ToDouble(pArray.GetValue(varIndex));
											}
											else
											{
												object pObj = propInfo.GetValue(pmdgStruct);
												if (pObj != null)
													SimVarCache.LocalVariables[key].dVal = Convert.ToDouble(pObj);
											}
										}
									}
									catch
									{
									}
								}
							}
							break;
						// Each supported type casts to its own CDU screen struct. The rows go to
						// the CDU_0 string variable, and the matching _BRT variable name is passed
						// along with them.
						case (uint)DATA_REQUESTS.READ_PMDG_CDU_0:
							switch (currentPmdgType)
							{
								case PMDG_TYPE.B737NGX:
									Pmdg737NGXEventList.PMDG_CDU_Screen cduData0 = (Pmdg737NGXEventList.PMDG_CDU_Screen)data.dwData[0];
									StreamPMDGFmcScreen("(L:AAO_PMDG_CDU_0, String)", "(L:AAO_PMDG_CDU_0_BRT)", cduData0.row);
									break;
								case PMDG_TYPE.B737NG3:
									Pmdg737NG3EventList.PMDG_CDU_Screen cduData1 = (Pmdg737NG3EventList.PMDG_CDU_Screen)data.dwData[0];
									StreamPMDGFmcScreen("(L:AAO_PMDG_CDU_0, String)", "(L:AAO_PMDG_CDU_0_BRT)", cduData1.row);
									break;
								case PMDG_TYPE.B747QOTS:
									Pmdg747EventList.PMDG_CDU_Screen cduData2 = (Pmdg747EventList.PMDG_CDU_Screen)data.dwData[0];
									StreamPMDGFmcScreen("(L:AAO_PMDG_CDU_0, String)", "(L:AAO_PMDG_CDU_0_BRT)", cduData2.row);
									break;
								case PMDG_TYPE.B737MSFS:
									Pmdg737MSFSEventList.PMDG_CDU_Screen cduData3 = (Pmdg737MSFSEventList.PMDG_CDU_Screen)data.dwData[0];
									StreamPMDGFmcScreen("(L:AAO_PMDG_CDU_0, String)", "(L:AAO_PMDG_CDU_0_BRT)", cduData3.row);
									break;
								case PMDG_TYPE.B777X:
									Pmdg777EventList.PMDG_CDU_Screen cduData4 = (Pmdg777EventList.PMDG_CDU_Screen)data.dwData[0];
									StreamPMDGFmcScreen("(L:AAO_PMDG_CDU_0, String)", "(L:AAO_PMDG_CDU_0_BRT)", cduData4.row);
									break;
								case PMDG_TYPE.B777MSFS:
									Pmdg777MSFSEventList.PMDG_CDU_Screen cduData5 = (Pmdg777MSFSEventList.PMDG_CDU_Screen)data.dwData[0];
									StreamPMDGFmcScreen("(L:AAO_PMDG_CDU_0, String)", "(L:AAO_PMDG_CDU_0_BRT)", cduData5.row);
									break;
							}
							break;
						// This is the same per-type dispatch as CDU 0, but it writes to the CDU_1
						// variable names.
						case (uint)DATA_REQUESTS.READ_PMDG_CDU_1:
							switch (currentPmdgType)
							{
								case PMDG_TYPE.B737NGX:
									Pmdg737NGXEventList.PMDG_CDU_Screen cduData0 = (Pmdg737NGXEventList.PMDG_CDU_Screen)data.dwData[0];
									StreamPMDGFmcScreen("(L:AAO_PMDG_CDU_1, String)", "(L:AAO_PMDG_CDU_1_BRT)", cduData0.row);
									break;
								case PMDG_TYPE.B737NG3:
									Pmdg737NG3EventList.PMDG_CDU_Screen cduData1 = (Pmdg737NG3EventList.PMDG_CDU_Screen)data.dwData[0];
									StreamPMDGFmcScreen("(L:AAO_PMDG_CDU_1, String)", "(L:AAO_PMDG_CDU_1_BRT)", cduData1.row);
									break;
								case PMDG_TYPE.B747QOTS:
									Pmdg747EventList.PMDG_CDU_Screen cduData2 = (Pmdg747EventList.PMDG_CDU_Screen)data.dwData[0];
									StreamPMDGFmcScreen("(L:AAO_PMDG_CDU_1, String)", "(L:AAO_PMDG_CDU_1_BRT)", cduData2.row);
									break;
								case PMDG_TYPE.B737MSFS:
									Pmdg737MSFSEventList.PMDG_CDU_Screen cduData3 = (Pmdg737MSFSEventList.PMDG_CDU_Screen)data.dwData[0];
									StreamPMDGFmcScreen("(L:AAO_PMDG_CDU_1, String)", "(L:AAO_PMDG_CDU_1_BRT)", cduData3.row);
									break;
								case PMDG_TYPE.B777X:
									Pmdg777EventList.PMDG_CDU_Screen cduData4 = (Pmdg777EventList.PMDG_CDU_Screen)data.dwData[0];
									StreamPMDGFmcScreen("(L:AAO_PMDG_CDU_1, String)", "(L:AAO_PMDG_CDU_1_BRT)", cduData4.row);
									break;
								case PMDG_TYPE.B777MSFS:
									Pmdg777MSFSEventList.PMDG_CDU_Screen cduData5 = (Pmdg777MSFSEventList.PMDG_CDU_Screen)data.dwData[0];
									StreamPMDGFmcScreen("(L:AAO_PMDG_CDU_1, String)", "(L:AAO_PMDG_CDU_1_BRT)", cduData5.row);
									break;
							}
							break;
						// A third CDU is handled only for the 747 and the two 777 types. The other
						// types ignore this reply.
						case (uint)DATA_REQUESTS.READ_PMDG_CDU_2:
							switch (currentPmdgType)
							{
								case PMDG_TYPE.B747QOTS:
									Pmdg747EventList.PMDG_CDU_Screen cduData0 = (Pmdg747EventList.PMDG_CDU_Screen)data.dwData[0];
									StreamPMDGFmcScreen("(L:AAO_PMDG_CDU_2, String)", "(L:AAO_PMDG_CDU_2_BRT)", cduData0.row);
									break;
								case PMDG_TYPE.B777X:
									Pmdg777EventList.PMDG_CDU_Screen cduData5 = (Pmdg777EventList.PMDG_CDU_Screen)data.dwData[0];
									StreamPMDGFmcScreen("(L:AAO_PMDG_CDU_2, String)", "(L:AAO_PMDG_CDU_2_BRT)", cduData5.row);
									break;
								case PMDG_TYPE.B777MSFS:
									Pmdg777MSFSEventList.PMDG_CDU_Screen cduData6 = (Pmdg777MSFSEventList.PMDG_CDU_Screen)data.dwData[0];
									StreamPMDGFmcScreen("(L:AAO_PMDG_CDU_2, String)", "(L:AAO_PMDG_CDU_2_BRT)", cduData6.row);
									break;
							}
							break;
						// CRJ and MD replies have a single struct layout each, so no type switch
						// is needed here.
						case (uint)DATA_REQUESTS.READ_ASCRJ_CDU_0:
							AsCrjMSFSEventList.cduDataStruct cr0_cduData = (AsCrjMSFSEventList.cduDataStruct)data.dwData[0];
							StreamAsCRJCduScreen("(L:AAO_ASCRJ_CDU_0, String)", cr0_cduData.cdu);
							break;
						case (uint)DATA_REQUESTS.READ_ASCRJ_CDU_1:
							AsCrjMSFSEventList.cduDataStruct cr1_cduData = (AsCrjMSFSEventList.cduDataStruct)data.dwData[0];
							StreamAsCRJCduScreen("(L:AAO_ASCRJ_CDU_1, String)", cr1_cduData.cdu);
							break;
						case (uint)DATA_REQUESTS.READ_LSHMD_CDU_0:
							LshMDMSFSEventList.cduDataStruct lsh0_cduData = (LshMDMSFSEventList.cduDataStruct)data.dwData[0];
							StreamLshMDCduScreen("(L:AAO_LSHMD_CDU_0, String)", lsh0_cduData.cdu);
							break;
						case (uint)DATA_REQUESTS.READ_LSHMD_CDU_1:
							LshMDMSFSEventList.cduDataStruct lsh1_cduData = (LshMDMSFSEventList.cduDataStruct)data.dwData[0];
							StreamLshMDCduScreen("(L:AAO_LSHMD_CDU_1, String)", lsh1_cduData.cdu);
							break;
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// This attribute lets the catch below also receive corrupted-state exceptions. debugWhere
		/// records which case was running, so the log shows where the failure happened.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		private void simconnect_OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
		{
			String debugWhere = "root";
			try
			{

				switch ((DATA_REQUESTS)data.dwRequestID)
				{
					case DATA_REQUESTS.INIT_DATA_STRUCTURE:
						debugWhere = "INIT_DATA_STRUCTURE";
						// The reply holds all registered numeric simvars, and SyncNumSimvars
						// copies them into the cache.
						variableDataStruct allSimvars = (variableDataStruct)data.dwData[0];
						SyncNumSimvars(allSimvars);
						break;
					case DATA_REQUESTS.READ_STRING_VARIABLES:
						debugWhere = "READ_STRING_VARIABLES";
						variableStrDataStruct allSimStrvars = (variableStrDataStruct)data.dwData[0];
						SyncStringSimvars(allSimStrvars);
						break;
					// The aircraft position reply is used to ask for an observation at the nearest
					// station. The answer comes back tagged REQUEST_WEATHER.
					case DATA_REQUESTS.REQUEST_WEATHER_NEAREST:
						debugWhere = "REQUEST_WEATHER_NEAREST";
						acPositionStruct p0 = (acPositionStruct)data.dwData[0];
						Sim.Connect.WeatherRequestObservationAtNearestStation(DATA_REQUESTS.REQUEST_WEATHER, Convert.ToSingle(p0.latitude), Convert.ToSingle(p0.longitude));
						break;
					case DATA_REQUESTS.REQUEST_WEATHER_INTERPOLATED:
						debugWhere = "REQUEST_WEATHER_INTERPOLATED";
						acPositionStruct p1 = (acPositionStruct)data.dwData[0];
						Sim.Connect.WeatherRequestInterpolatedObservation(DATA_REQUESTS.REQUEST_WEATHER, Convert.ToSingle(p1.latitude), Convert.ToSingle(p1.longitude), Convert.ToSingle(p1.altitude));
						break;
					case DATA_REQUESTS.TEST_SCRIPT:
						debugWhere = "TEST_SCRIPT";
						variableDataStruct allTestSimvars = (variableDataStruct)data.dwData[0];
						SyncNumSimvars(allTestSimvars);
						// Each test script runs in debug mode. A script is removed before
						// ProcessScript runs it, so one that throws does not stay first in the list.
						while (testScripts.Count > 0)
						{
							try
							{
								// The internal clipboard is set to the RPNDBG marker before each
								// test script runs. A clipboard failure is ignored so that the
								// script still runs.
								InternalClipboard.Clear();
								InternalClipboard.SetText("RPNDBG"); //SET RPNDBG
							}
							catch
							{
							}
							ScriptCall callIt = new ScriptCall(testScripts[0]);
							testScripts.RemoveAt(0);
							callIt.debug = true;
							ProcessScript(callIt);
						}
						break;
					case DATA_REQUESTS.CREATE_OBJECT_INIT:
						{
							debugWhere = "CREATE_OBJECT_INIT";
							acPositionStruct p2 = (acPositionStruct)data.dwData[0];

							// Each CREATE_OBJECT_INIT reply consumes the first queued command, so
							// replies must match the order in which commands were queued. The code
							// drops the first 14 and the last character, then splits on commas.
							String createObjCode = createObjCmds[0];
							createObjCmds.RemoveAt(0);
							// Argument layout: [0] object name, [1] ABS or REL, [2..4] position,
							// [5] pitch, [6] bank, [7] heading, [8] airspeed, [9] on-ground flag,
							// [10] and [11] stored as "[11]|[10]".
							String[] createObjArgs = createObjCode.Substring(14, createObjCode.Length - 15).Split(',');
							String objectName = createObjArgs[0];

							if (createObjArgs[1].Equals("ABS"))
							{
								try
								{
									SIMCONNECT_DATA_INITPOSITION values = new SIMCONNECT_DATA_INITPOSITION();
									values.Latitude = Double.Parse(createObjArgs[2], System.Globalization.CultureInfo.InvariantCulture);
									values.Longitude = Double.Parse(createObjArgs[3], System.Globalization.CultureInfo.InvariantCulture);
									values.Altitude = Double.Parse(createObjArgs[4], System.Globalization.CultureInfo.InvariantCulture);
									values.Pitch = Double.Parse(createObjArgs[5], System.Globalization.CultureInfo.InvariantCulture);
									values.Bank = Double.Parse(createObjArgs[6], System.Globalization.CultureInfo.InvariantCulture);
									values.Heading = Double.Parse(createObjArgs[7], System.Globalization.CultureInfo.InvariantCulture);
									values.Airspeed = UInt32.Parse(createObjArgs[8]);
									values.OnGround = UInt32.Parse(createObjArgs[9]);
									// The id entry is added only after every field has parsed. A
									// parse failure therefore skips both the entry and the create
									// call.
									createObjIdvars.Add(createObjArgs[11] + "|" + createObjArgs[10]);
									Sim.AICreateSimulatedObject(objectName, values, DATA_REQUESTS.CREATE_OBJECT);
								}
								catch
								{
								}
							}

							if (createObjArgs[1].Equals("REL"))
							{
								try
								{
									// A relative bearing is added to the aircraft heading and
									// wrapped once. For example, 30 plus a heading of 350 gives
									// 380, which becomes 20.
									double brg = Double.Parse(createObjArgs[2], System.Globalization.CultureInfo.InvariantCulture) + p2.heading;
									if (brg >= 360.0d) brg = brg - 360.0d;
									double ddd = Double.Parse(createObjArgs[3], System.Globalization.CultureInfo.InvariantCulture);
									double aaa = Double.Parse(createObjArgs[4], System.Globalization.CultureInfo.InvariantCulture);

									// The spawn point is computed from the aircraft position at
									// the wrapped bearing, with distance [3] and altitude [4]
									// passed to GeoCalc.
									GeoLocation newPos = GeoCalc.FindPointAtDistanceFrom(new GeoLocation(p2.latitude, p2.longitude, p2.altitude), brg, ddd, aaa);
									SIMCONNECT_DATA_INITPOSITION values = new SIMCONNECT_DATA_INITPOSITION();
									values.Latitude = newPos.Latitude;
									values.Longitude = newPos.Longitude;
									values.Altitude = newPos.Altitude;
									values.Pitch = Double.Parse(createObjArgs[5], System.Globalization.CultureInfo.InvariantCulture);
									values.Bank = Double.Parse(createObjArgs[6], System.Globalization.CultureInfo.InvariantCulture);
									// The object's heading is also relative to the aircraft
									// heading and wrapped the same way. For example, 90 plus a
									// heading of 300 gives 390, which becomes 30.
									values.Heading = Double.Parse(createObjArgs[7], System.Globalization.CultureInfo.InvariantCulture) + p2.heading;
									if (values.Heading >= 360.0d) values.Heading = values.Heading - 360.0d;
									values.Airspeed = UInt32.Parse(createObjArgs[8]);
									values.OnGround = UInt32.Parse(createObjArgs[9]);

									createObjIdvars.Add(createObjArgs[11] + "|" + createObjArgs[10]);

									Sim.AICreateSimulatedObject(objectName, values, DATA_REQUESTS.CREATE_OBJECT);
								}
								catch
								{
								}
							}

							break;
						}
					case DATA_REQUESTS.CREATE_ROUTE_INIT:
						{
							//SendWaypointsToObject
							debugWhere = "CREATE_ROUTE_INIT";
							acPositionStruct p2 = (acPositionStruct)data.dwData[0];
							// Routes are taken from the front of their own list. The code strips
							// the first 15 and the last character and splits the rest into [0],
							// the route file name [1], and an optional loop flag [2].
							String sendWpCode = sendObjRouteCmds[0];
							sendObjRouteCmds.RemoveAt(0);
							String[] waypointArgs = sendWpCode.Substring(15, sendWpCode.Length - 16).Split(',');
							bool loop = false;
							if (waypointArgs.Length >= 2)
							{
								// Looping is enabled only when exactly three arguments are given
								// and the third parses to 1.
								if (waypointArgs.Length == 3 && Int32.Parse(waypointArgs[2]) == 1)
									loop = true;
								String scriptPath = System.IO.Path.Combine(profile.scriptsPath, waypointArgs[1]);
								try
								{
									List<GeoLocation> wpList = new List<GeoLocation>();
									String[] routeLines = System.IO.File.ReadAllLines(scriptPath);
									// The route starts at the aircraft's position and heading.
									// Each REL line is measured from the previous waypoint.
									GeoLocation lastWp = new GeoLocation(p2.latitude, p2.longitude, p2.altitude);
									double currHdg = p2.heading;
									foreach (String l in routeLines)
									{
										// Lines starting with ";" are skipped. Lines without
										// exactly six fields, or with a tag other than REL or ABS,
										// are silently ignored.
										if (!l.StartsWith(";")) // Ignore comments
										{
											String[] c = l.Split(',');
											if (c.Length == 6)
											{
												if (c[0].Equals("REL"))
												{
													// The bearing is relative to currHdg and wrapped
													// once, like the object spawn bearing.
													double brg = Double.Parse(c[1], System.Globalization.CultureInfo.InvariantCulture) + currHdg;
													if (brg >= 360.0d) brg = brg - 360.0d;
													double ddd = Double.Parse(c[2], System.Globalization.CultureInfo.InvariantCulture);
													double aaa = Double.Parse(c[3], System.Globalization.CultureInfo.InvariantCulture);
													double aas = Double.Parse(c[4], System.Globalization.CultureInfo.InvariantCulture);
													int ogr = Int32.Parse(c[5]);

													GeoLocation newWp = GeoCalc.FindPointAtDistanceFrom(lastWp, brg, ddd, aaa);
													// currHdg becomes the bearing from the previous
													// waypoint to the new one. A following "REL,0,…"
													// line therefore continues straight along the same
													// track.
													currHdg = GeoCalc.degreeBearing(lastWp, newWp);
													newWp.AirSpeed = aas;
													newWp.OnGround = ogr;
													wpList.Add(newWp);
													lastWp = newWp;
												}
												else if (c[0].Equals("ABS"))
												{
													double lat = Double.Parse(c[1], System.Globalization.CultureInfo.InvariantCulture);
													double lon = Double.Parse(c[2], System.Globalization.CultureInfo.InvariantCulture);
													double alt = Double.Parse(c[3], System.Globalization.CultureInfo.InvariantCulture);
													double aas = Double.Parse(c[4], System.Globalization.CultureInfo.InvariantCulture);
													int ogr = Int32.Parse(c[5]);

													// An ABS line replaces the reference point, so later
													// REL lines are measured from it while keeping the
													// last computed heading.
													lastWp = new GeoLocation(lat, lon, alt);
													lastWp.AirSpeed = aas;
													lastWp.OnGround = ogr;
													wpList.Add(lastWp);
												}
											}
										}
									}
									// Any parse or file error jumps to the catch and sends
									// nothing, so a route is sent whole or not at all.
									if (wpList.Count > 0)
										SendWaypointsToObject(wpList, data.dwObjectID, loop);
								}
								catch
								{
								}
							}
							break;
						}
					case DATA_REQUESTS.PROCESS_SCRIPTS:
						{
							debugWhere = "PROCESS_SCRIPTS";
							// Simvars are synced before the queue is drained, so every script in
							// this batch sees the values from this reply.
							variableDataStruct allScriptSimvars = (variableDataStruct)data.dwData[0];
							SyncNumSimvars(allScriptSimvars);
							ScriptCall toProcess;
							// The loop drains every call queued up to now. Calls enqueued while it
							// runs are also processed if they arrive before the queue is empty.
							while (_scriptFiFo.TryDequeue(out toProcess))
							{
								// Direct execution of a remote-sent piece of script: No id, not waiting for options etc.
								if (toProcess.direct)
								{
									// OPENOBSERVER and CLOSEOBSERVER are control keywords. Any
									// other direct code is prepared with InitRemoteScriptCode and
									// run at once.
									if(toProcess.scriptCode.Equals("OPENOBSERVER"))
									{
										OpenScriptObserver();
									}
									else if (toProcess.scriptCode.Equals("CLOSEOBSERVER"))
									{
										CloseScriptObserver();
									}
									else
									{
										InitRemoteScriptCode(toProcess.scriptCode);
										ProcessScript(toProcess);
									}
								}
								else if (toProcess.scriptId.StartsWith("AAO_CL_")) // Checklist commands
								{
									// CHECKED resets the confirm variable, removes the CHECKLIST
									// grammar and clears the waiting state, but it keeps the
									// checklist stack.
									if (toProcess.scriptId.Equals("AAO_CL_CHECKED"))
									{
										if (SimVarCache.LocalVariables.ContainsKey("(L:AaoClConfirm)"))
											SimVarCache.LocalVariables["(L:AaoClConfirm)"].dVal = 0;
										MainWindow.Instance.RemoveCustomGrammer("CHECKLIST");
										waitingForConfirmation = false;
										waitingRepeatCounter = 0;
										lastChecklistCommand = null;
									}
									else if (toProcess.scriptId.Equals("AAO_CL_STOP"))
									{
										if (SimVarCache.LocalVariables.ContainsKey(checkListVarName))
											SimVarCache.LocalVariables[checkListVarName].dVal = 0;
										MainWindow.Instance.RemoveCustomGrammer("CHECKLIST");
										checklistCustomConfirmation = null;
										checkListStack.Clear();
										waitingForConfirmation = false;
										waitingRepeatCounter = 0;
										lastChecklistCommand = null;
									}
									else if (toProcess.scriptId.Equals("AAO_CL_PAUSE_TOGGLE"))
									{
										if (checklistPaused)
											checklistPaused = false;
										else
											checklistPaused = true;
									}
									else if (checklistCustomConfirmation != null)
									{
										// The confirm value is the 1-based position of the spoken
										// code in the custom list. For example, with ["YES","NO"],
										// "NO" sets 2. A phrase not in the list changes nothing.
										int confidx = checklistCustomConfirmation.IndexOf(toProcess.scriptCode);
										if (confidx >= 0)
										{
											SimVarCache.LocalVariables["(L:AaoClConfirm)"].dVal = confidx + 1;
											MainWindow.Instance.RemoveCustomGrammer("CHECKLIST");
											checklistCustomConfirmation = null;
											waitingForConfirmation = false;
											waitingRepeatCounter = 0;
											lastChecklistCommand = null;
										}
									}
									else
									{
										// The first paused script whose rPNCondition ends the
										// script ID is resumed. The break right after Remove stops
										// the enumeration before the changed list is read again.
										foreach (PausedScript pScr in pausedScripts)
										{
											if (toProcess.scriptId.EndsWith(pScr.rPNCondition))
											{
												// Continuous paused scripts keep their grammar and
												// stay in the list, so they can be triggered again.
												if (!pScr.continuous)
												{
													MainWindow.Instance.RemoveCustomGrammer(pScr.rPNCondition);
													pausedScripts.Remove(pScr);
												}
												ScriptCall sCall = new ScriptCall(pScr.code);
												ProcessScript(sCall);
												break;
											}
										}
									}
								}
								else if (repeatingScripts.ContainsKey(toProcess.scriptId)) // Repeated script that is allready in the list = Stop signal
								{
									repeatingScripts.Remove(toProcess.scriptId);
								}
								else
								{
									// Toggle Switches = Regular execution
									Script s = profile.GetScript(toProcess.scriptId);
									if (s != null)
									{
										// The queued call gets its code from the profile script
										// with the same ID. An unknown ID is dropped without
										// running anything.
										toProcess.scriptCode = s.script;
										ProcessScript(toProcess);
										// A script flagged repeat is registered after its first
										// run, so the next call with the same ID takes the stop
										// branch above.
										if (s.repeat && !repeatingScripts.ContainsKey(toProcess.scriptId))
											repeatingScripts.Add(toProcess.scriptId, new ScriptCall(toProcess.scriptCode));
									}
								}
							}
							break;
						}
				}
			}
			catch (Exception e)
			{
				// The log gets the failing case, then the exception type, message and stack trace,
				// one per line.
				profile.logIt("simconnect_OnRecvSimobjectData " + debugWhere + " EXCEPTION!");
				profile.logIt(e.GetType().ToString());
				profile.logIt(e.Message);
				profile.logIt(e.StackTrace);
			}
		}

		/// <summary>
		/// Converts a double to a 32-bit two's-complement pattern, first clamping it to plus or
		/// minus limit when limit is non-zero.
		/// </summary>
		private UInt32 EncodeDouble(double val, int limit = 0)
		{
			if (limit != 0)
			{
				if (val > limit)
					val = limit;
				if (val < -limit)
					val = -limit;
			}
			// Convert.ToUInt32 rounds to the nearest integer, with ties going to the even value,
			// so 2.5 becomes 2 and 3.5 becomes 4.
			if (val >= 0)
				return Convert.ToUInt32(val);
			// For a negative value v, rounding gives n, and MaxValue + n + 1 is the unsigned form
			// of n. For example, -5 gives -4, and 4294967295 - 4 = 4294967291 is -5 in two's
			// complement.
			int i16Output = Convert.ToInt32(val) + 1;
			// Values between -0.5 and 0 round to 0, giving 1, which is capped to 0. They therefore
			// encode as 4294967295, the pattern for -1.
			if (i16Output > 0)
				i16Output = 0;
			return Convert.ToUInt32(UInt32.MaxValue + i16Output);
		}
	}
}

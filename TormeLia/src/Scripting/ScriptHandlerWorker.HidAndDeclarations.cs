/*
 * Locates flight simulator packages on disk and reads text fields from HID devices. It also
 * declares the enums, static variable tables and marshalled structs used to talk to SimConnect.
 * FindPackage calls ReadPackagesPath, which finds the simulator's UserCfg.opt and reads its
 * InstalledPackagesPath line. FindPackage then searches the Community and Official folders under
 * that path for a folder with the requested name. The three HID readers share one conversion: each
 * nonzero byte becomes one char. The structs use Pack = 1, so fields are laid out back to back
 * with no padding bytes between them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using Microsoft.FlightSimulator.SimConnect;
using TormeLia;

namespace TormeLia.Scripting {
    public partial class ScriptHandlerWorker : Window {
        /// <summary>
        /// Looks in Community first, so a package found there shadows one of the same name under
        /// Official. Returns null when neither holds it, or when no packages path is found.
        /// </summary>
        private string FindPackage(string tofind) {
            string packagesPath = ReadPackagesPath();
            if (packagesPath == null) {
                return null;
            }
            // Names are compared with case-sensitive Equals, and only the direct subfolders of
            // Community are checked.
            DirectoryInfo directory = new DirectoryInfo(Path.Combine(packagesPath, "Community"));
            if (directory.Exists) {
                foreach (var vFolder in directory.GetDirectories()) {
                    if (vFolder.Name.Equals(tofind)) {
                        return vFolder.FullName;
                    }
                }
            }

            directory = new DirectoryInfo(Path.Combine(packagesPath, "Official"));
            if (directory.Exists) {
                var folders = directory.GetDirectories();
                if (folders.Length > 0) {
                    // Under Official, only the first subfolder returned by GetDirectories is
                    // searched, one level deeper.
                    foreach (var vFolder in folders[0].GetDirectories()) {
                        if (vFolder.Name.Equals(tofind)) {
                            return vFolder.FullName;
                        }
                    }
                }
            }
            return null;
        }

        private string GetProductString(HidLibrary.HidDevice d) {
            byte[] pr;
            d.ReadProduct(out pr);
            string str = "";
            // Zero bytes are dropped and every other byte becomes one char, so the UTF-16 bytes
            // 'A',0,'B',0 give "AB". Any non-ASCII code unit is split into separate chars.
            foreach (var a in pr) {
                if (a > 0) {
                    str += ((char)a).ToString();
                }
            }
            return str;
        }

        private string GetReportString(HidLibrary.HidDevice d, byte repid) {
            byte[] rp;
            // Reads the device's serial number string; the repid argument is not used in this
            // method.
            d.ReadSerialNumber(out rp);
            string str = "";
            foreach (var a in rp) {
                if (a > 0) {
                    str += ((char)a).ToString();
                }
            }
            return str;
        }

        private string GetManufacturerString(HidLibrary.HidDevice d) {
            byte[] rp;
            d.ReadManufacturer(out rp);
            string str = "";
            foreach (var a in rp) {
                if (a > 0) {
                    str += ((char)a).ToString();
                }
            }
            return str;
        }

        private string ReadPackagesPath() {
            try {
                string MSFSProgramDataPath = null;
                string MSFSCommunityFolder = null;

                string AppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                // Check for regular version of Flight Simulator
                if (Directory.Exists(AppDataFolder)) {
                    // The standard install keeps UserCfg.opt directly in the roaming "Microsoft
                    // Flight Simulator" folder.
                    AppDataFolder = Path.Combine(AppDataFolder, "Microsoft Flight Simulator");
                    if (Directory.Exists(AppDataFolder)) {
                        string FlightSimUserConfigFile = Path.Combine(AppDataFolder, @"UserCfg.opt");
                        if (File.Exists(FlightSimUserConfigFile)) {
                            // Despite its name, this variable holds the path of the UserCfg.opt
                            // file, which is read below.
                            MSFSCommunityFolder = FlightSimUserConfigFile ?? "";
                            MSFSProgramDataPath = AppDataFolder;
                        }
                    }
                }

                // Check for package based version of Flight Simulator
                var AppToCheck = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages"));
                if (AppToCheck.Exists) {
                    // Check all Microsoft.FlightSimulator_XXX folders for the user config file
                    foreach (var f in AppToCheck.GetDirectories("Microsoft.FlightSimulator_*")) {
                        string CheckFolder = Path.Combine(f.FullName, @"LocalCache");
                        string FlightSimUserConfigFile = Path.Combine(CheckFolder, @"UserCfg.opt");
                        {
                            if (File.Exists(FlightSimUserConfigFile)) {
                                MSFSCommunityFolder = FlightSimUserConfigFile ?? "";
                                MSFSProgramDataPath = CheckFolder;
                                break;
                            }
                        }
                    }
                }

                if ((MSFSProgramDataPath != null) & (MSFSCommunityFolder != null)) {
                    using (StreamReader sr = new StreamReader(MSFSCommunityFolder)) {
                        string fileLine;
                        while ((fileLine = sr.ReadLine()) != null) {
                            // For a line such as InstalledPackagesPath "D:\Sim" the prefix is cut
                            // off and the quotes are removed, giving D:\Sim. A line that leaves
                            // nothing is skipped and the loop continues.
                            if (fileLine.Trim().StartsWith(@"InstalledPackagesPath ")) {
                                string PackagesPath = fileLine.Substring(@"InstalledPackagesPath ".Length).Replace(@"""", "");
                                if (PackagesPath.Length > 0) {
                                    return PackagesPath.Trim();
                                }
                            }
                        }
                    }
                }
            }
            catch {
            }
            // Reached when no config file is found, when no usable line exists, or when any
            // exception is swallowed above.
            return null;
        }

        #region Declarations
        public enum DATA_REQUESTS {
            NONE,
            SYSTEM_STATE,
            INIT_DATA_STRUCTURE,
            TEST_SCRIPT,
            PROCESS_SCRIPTS,
            READ_STRING_VARIABLES,
            READ_JSON_DATA_SET,
            /// <summary>
            /// Values 10 through 19 are a block of request IDs for JSON reads, addressed as base
            /// plus offset. Values 7 to 9 are left unused, and CREATE_OBJECT_INIT continues at 20.
            /// </summary>
            READ_JSON_DATA_GET_BASE = 10,
            READ_JSON_DATA_GET_END = 19,
            CREATE_OBJECT_INIT,
            CREATE_ROUTE_INIT,
            CREATE_OBJECT,
            REMOVE_OBJECT,
            GENERIC_REMOVE,
            REQUEST_AI_DATA,
            READ_PMDG_DATA,
            READ_PMDG_CDU_0,
            READ_PMDG_CDU_1,
            READ_PMDG_CDU_2,
            READ_ASCRJ_CDU_0,
            READ_ASCRJ_CDU_1,
            READ_LSHMD_CDU_0,
            READ_LSHMD_CDU_1,
            REQUEST_FACILITIES,
            REQUEST_WEATHER,
            REQUEST_WEATHER_NEAREST,
            REQUEST_WEATHER_INTERPOLATED,
            REQUEST_CAMERA_POSITION,
            GET_INPUT_EVENT
        };
        public enum DEFINITIONS {
            NO_DEFINITION,
            POSITION_DATA,
            OBJECT_WAYPOINTS,
            AI_DATASTRUCT,
            INPUT_EVENT_VAR,
            VARIABLE_GET_DATA,
            VARIABLE_GET_STRING_DATA,
            CAUSE_ERROR,
            JSON_STRING,
            PMDG_DATA_DEFINITION,
            PMDG_CDU_DEFINITION,
            ASCRJ_CDU_DEFINITION,
            LSHMD_CDU_DEFINITION,
            /// <summary>
            /// IDs from 1000 to 4999 are a range of data definitions for variables, separate from
            /// the fixed definitions below 1000.
            /// </summary>
            ASSIGNED_VARIABLE_BASE = 1000,
            ASSIGNED_VARIABLE_END = 4999
        };
        public enum EVENTS {
            NO_EVENT,
            PAUSE,
            CRASHED,
            SIMSTART,
            SIMSTOP,
            SLEW_TOGGLE,
            FREEZE_LATITUDE_LONGITUDE_TOGGLE,
            FREEZE_ALTITUDE_TOGGLE,
            FREEZE_ATTITUDE_TOGGLE,
            MESSAGE,
            /// <summary>
            /// Two ID ranges follow: 1000 to 4999 for assigned events and 5000 to 7499 for listened
            /// events.
            /// </summary>
            ASSIGNED_EVENT_BASE = 1000,
            ASSIGNED_EVENT_END = 4999,
            LISTEN_TO_EVENT_BASE = 5000,
            LISTEN_TO_EVENT_END = 7499
        };
        public enum CLIENT_DATA_AREAS {
            JSON_SET_CLIENT_AREA = 1,
            PMDG_DATA_ID,
            PMDG_CDU_0_ID,
            PMDG_CDU_1_ID,
            PMDG_CDU_2_ID,
            ASCRJ_CDU_0_ID,
            ASCRJ_CDU_1_ID,
            LSHMD_CDU_0_ID,
            LSHMD_CDU_1_ID,
            /// <summary>
            /// The named areas take 1 through 9, so the JSON read areas run from 10 to 19.
            /// </summary>
            JSON_GET_CLIENT_AREA_BASE,
            JSON_GET_CLIENT_AREA_END = 19
        };
        public enum NOTIFICATION_GROUPS {
            EVENT_GROUP = 0, // should be zero!!
            LISTEN_TO_GROUP,
            OBJECT_HANDLER_GROUP
        };
        public enum PMDG_TYPE {
            NONE,
            B737NGX,
            B737NG3,
            B777X,
            B747QOTS,
            B737MSFS,
            B777MSFS
        };

        /// <summary>
        /// These static maps are keyed by a uint index and are shared by every instance of
        /// ScriptHandlerWorker; one holds numeric variables and the other string variables.
        /// </summary>
        private static Dictionary<uint, LVarValue> SimulatorVariablesByIndex = new Dictionary<uint, LVarValue>();
        private static Dictionary<uint, LVarValue> SimulatorStringVariablesByIndex = new Dictionary<uint, LVarValue>();

        /// <summary>
        /// 4-byte id followed by a fixed 256-char string buffer. The marshaller truncates or pads
        /// the value to that size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SingleStrVar {
            public uint id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string value;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SingleVar {
            public uint id;
            public double value;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct acPositionStruct {
            public double latitude;
            public double longitude;
            public double altitude;
            public double heading;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct aiDataStruct {
            public long etd; 
            public long eta; 
            public long isUserSim;
            public double latitude;
            public double longitude;
            public double altitude;
            public double altAGL;
            public double speed;
            public double pitch;
            public double bank;
            public double heading;
            public double velocityBodyX;
            public double velocityBodyY;
            public double velocityBodyZ;
            public double ias;
            public double vs;
            public double maxMach;
            public long combustion_1;
            public long combustion_2;
            public long combustion_3;
            public long combustion_4;
            public long throttlePos_1;
            public long throttlePos_2;
            public long throttlePos_3;
            public long throttlePos_4;
            public long propPos_1;
            public long propPos_2;
            public long propPos_3;
            public long propPos_4;
            public long flapsHandlePos;
            public long afterBurnerStage;
            public double staticCgToGround;
            public double staticPitch;
            public double gearHandlePos;
            public double spoilerPos;
            public double rudderPos;
            public double elevatorPos;
            public double aileronPos;
            public double comActiveFrequency;
            public long strobe;
            public long landinglight;
            public long beacon;
            public long navlight;
            public long smoke;
            public long isGearRetractable;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string title;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string atcAirline;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string atcModel;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string atcId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string atcType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string flightNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string trafficState;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string fromAirport;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string toAirport;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string assignedRunway;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string assignedParking;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string category;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct caJsonStruct {
            /// <summary>
            /// Fixed-size byte buffer of CLIENT_AREA_SIZE bytes. The marshaller expects exactly
            /// that many bytes in the array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = CLIENT_AREA_SIZE)]
            public byte[] json;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct varValueStruct {
            public double dValue;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct variableDataStruct {
            /// <summary>
            /// Block of 600 SingleVar entries, 600 × 12 = 7200 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 600)]
            public SingleVar[] vars;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct variableStrDataStruct {
            /// <summary>
            /// Block of 25 SingleStrVar entries, each a uint id plus a 256-char buffer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            public SingleStrVar[] vars;
        }
        #endregion
    }   
}

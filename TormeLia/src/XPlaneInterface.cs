/*
 * Talks to X-Plane over UDP. It sends DREF packets to set datarefs, CMND packets for commands, and
 * RREF packets to subscribe to or cancel dataref updates. It also listens for RREF replies and
 * decodes them into LVarValue objects registered in SimVarCache.LocalVariables. AddDataRef gives
 * each new dataref name a numeric index, and that index tags its subscription so replies can be
 * routed back; string datarefs are subscribed one character element at a time. Connect must run
 * before anything is sent, and a timer re-requests numeric datarefs whose reply is still pending.
 */
namespace TormeLia
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Windows;
    using Microsoft.FlightSimulator.SimConnect;
    using Newtonsoft.Json.Linq;
    /// <summary>
    /// Singleton reached through Instance. The dataref registries are static, while the sockets,
    /// the timer and the pending-request table belong to the instance.
    /// </summary>
    public class XPlaneInterface{
        private static XPlaneInterface _instance;

        /// <summary>
        /// Numeric datarefs keyed by the index sent in their RREF subscription.
        /// </summary>
        private static Dictionary<int, DataRef> DataRefsByIndex = new Dictionary<int, DataRef>();
        /// <summary>
        /// String datarefs keyed by the index shared by all of their character-element
        /// subscriptions.
        /// </summary>
        private static Dictionary<int, DataRef> StringDataRefsByIndex = new Dictionary<int, DataRef>();
        /// <summary>
        /// Maps a dataref name to its index, so a name registered twice reuses the first entry.
        /// </summary>
        private static Dictionary<String, int> DataRefIndex = new Dictionary<string, int>();
        private UdpClient receiver = null;
        private UdpClient sender = null;
        private IPEndPoint xpEndpoint;
        private Boolean StopListening = false;
        private Definitions profile = Definitions.Instance;
        /// <summary>
        /// Starts at 1 because ReceiveData treats an index of 0 as the end of a reply.
        /// </summary>
        private int drefIndex = 1;
        /// <summary>
        /// Numeric requests still waiting for a reply. The timer thread and the receive callback
        /// both touch it, so every access is locked.
        /// </summary>
        private Dictionary<int, DataRef> RequestedDrefs = new Dictionary<int, DataRef>();
        private System.Timers.Timer queueTimer = new System.Timers.Timer();
        private XPlaneInterface()
        {
            queueTimer = new System.Timers.Timer();
            // Half-second ticks, matching the 0.5 s age threshold checked in QueueTimer_Elapsed.
            queueTimer.Interval = 500;
            queueTimer.Elapsed += QueueTimer_Elapsed;
        }
        /// <summary>
        /// Copies the keys under the lock, then looks each one up again, since ReceiveData may
        /// remove entries meanwhile. An entry requested at t=0 with no reply is re-requested on the
        /// first tick after 0.5 s. Because requested isn't updated here, it keeps being
        /// re-requested every tick until a reply removes it.
        /// </summary>
        private void QueueTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            List<int> Keys = new List<int>();
            lock (this.RequestedDrefs) { Keys.AddRange(this.RequestedDrefs.Keys); }
            foreach (int K in Keys) { 
                DataRef D;
                bool found;
                lock (this.RequestedDrefs) { found = this.RequestedDrefs.TryGetValue(K, out D); }
                if (found)
                {
                    TimeSpan TS = new TimeSpan(DateTime.Now.Ticks - D.requested.Ticks);
                    if (TS.TotalSeconds > 0.5)
                    {
                        this.RequestDataRef(D.drefName, this.profile.XPlaneNumUpdate, K);
                    }
                }
            }
        }
        public static XPlaneInterface Instance
        {
            get
            {
                // Created on first access.
                if (_instance == null)
                {
                    _instance = new XPlaneInterface();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Sockets are built only on the first call, while sender is null. Later calls just clear
        /// StopListening and restart the timer. The receiver binds to the sender's own local
        /// endpoint, so X-Plane's replies to subscriptions sent from that port reach it. The sender
        /// must therefore be connected before LocalEP is read.
        /// </summary>
        public void Connect()
        {
            this.StopListening = false;
            if (this.sender == null)
            {
                this.xpEndpoint = new IPEndPoint(
                    IPAddress.Parse(this.profile.XPlaneIP),
                    this.profile.XPlanePort);
                this.sender = new UdpClient();
                this.sender.Connect(
                    xpEndpoint.Address,
                    xpEndpoint.Port);
                this.receiver = new UdpClient(LocalEP);
                SetDataRef("sim/operation/override/override_joystick", 1);
                this.receiver.BeginReceive(ReceiveData, null);
            }
            this.queueTimer.Start();
        }
        public IPEndPoint LocalEP
        {
            get
            {
                // Only valid after Connect; with a null sender this throws.
                return (IPEndPoint)this.sender.Client.LocalEndPoint;
            }
        }
        /// <summary>
        /// Stops the timer and sets StopListening first, so a pending receive callback returns
        /// without re-arming. Clean runs before the sockets are disposed because its cancel packets
        /// still need the sender. Any exception from these steps is swallowed.
        /// </summary>
        public void Close()
        {
            this.queueTimer.Stop();
            this.StopListening = true;
            if (this.sender != null)
            {
                try
                {
                    Clean();
                    Quit();
                    this.sender.Dispose();
                    this.receiver.Dispose();
                    this.sender = null;
                }
                catch { }
            }

        }
        /// <summary>
        /// Sends a cancel for every registered subscription, then empties all registries. Entries
        /// already added to SimVarCache.LocalVariables are left in place.
        /// </summary>
        public void Clean()
        {
            foreach (Int32 K in DataRefsByIndex.Keys)
            {
                CancelDataRef(DataRefsByIndex[K].drefName, K);
            }
            foreach (Int32 K in StringDataRefsByIndex.Keys)
            {
                for (int I = 0; I < StringDataRefsByIndex[K].strlen; I++)
                {
                    // Each element of a string dataref was subscribed under the same index, so
                    // each element name is cancelled with it.
                    CancelDataRef(StringDataRefsByIndex[K].drefName + "[" + I.ToString() + "]", K);
                }
            }
            DataRefIndex.Clear();
            DataRefsByIndex.Clear();
            StringDataRefsByIndex.Clear();
            lock (this.RequestedDrefs) { this.RequestedDrefs.Clear(); }
        }
        public void Quit()
        {
        }

        /// <summary>
        /// The buffer is zero-filled on allocation, so the bytes after the copied name end it. For
        /// example, a 5-character name fills bytes 9 to 13 and byte 14 stays 0.
        /// </summary>
        private static byte[] BuildDREFPacket(string dataRef, float value)
        {
            // DREFs are 5 + 4 + 500 bytes in length: 
            byte[] buffer = new byte[509];
            // The first five bytes are reserved for "DREF" + delimiter of 0:
            Buffer.BlockCopy(Encoding.UTF8.GetBytes("DREF\0"), 0, buffer, 0, 5);
            // The parameter value is contained in the next four bytes:
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, buffer, 5, 4);
            // The message is completed by the DREF string and a delimiter of 0 (filler bytes):
            Buffer.BlockCopy(Encoding.UTF8.GetBytes(dataRef + "\0"), 0, buffer, 9, dataRef.Length);
            return buffer;
        }
        /// <summary>
        /// Writes the int's four bytes in BitConverter's machine byte order and copies the name's
        /// terminator explicitly.
        /// </summary>
        private static byte[] BuildDREFPacket(string dataRef, int value)
        {
            // DREFs are 5 + 4 + 500 bytes in length: 
            byte[] buffer = new byte[509];
            // The first five bytes are reserved for "DREF" + delimiter of 0:
            Buffer.BlockCopy(Encoding.UTF8.GetBytes("DREF\0"), 0, buffer, 0, 5);
            // The parameter value is contained in the next four bytes:
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, buffer, 5, 4);
            // The message is completed by the DREF string and a delimiter of 0 (filler bytes):
            Buffer.BlockCopy(Encoding.UTF8.GetBytes(dataRef + "\0"), 0, buffer, 9, dataRef.Length+1);
            return buffer;
        }
        /// <summary>
        /// Layout is a 5-byte header, frequency at offset 5, index at offset 9 and the name from
        /// offset 13, leaving 400 bytes for the name plus terminator. A 20-character name occupies
        /// bytes 13 to 32, with the terminator at 33.
        /// </summary>
        private static byte[] BuildRREFPacket(string dataRef, int freq, int idx)
        {
            byte[] buffer = new byte[413];
            // leading RREF\0
            Buffer.BlockCopy(Encoding.UTF8.GetBytes("RREF\0"), 0, buffer, 0, 5);
            // then frequency
            Buffer.BlockCopy(BitConverter.GetBytes(freq), 0, buffer, 5, 4);
            // then index
            Buffer.BlockCopy(BitConverter.GetBytes(idx), 0, buffer, 9, 4);
            // data ref
            Buffer.BlockCopy(Encoding.UTF8.GetBytes(dataRef + "\0"), 0, buffer, 13, dataRef.Length+1);
            return buffer;
        }
        /// <summary>
        /// Same layout as BuildRREFPacket with a frequency of 0, which asks X-Plane to stop sending
        /// that index.
        /// </summary>
        private static byte[] BuildCancelPacket(string dataRef, int idx)
        {
            byte[] buffer = new byte[413];
            // leading RREF\0
            Buffer.BlockCopy(Encoding.UTF8.GetBytes("RREF\0"), 0, buffer, 0, 5);
            // then frequency
            Buffer.BlockCopy(BitConverter.GetBytes(0), 0, buffer, 5, 4);
            // then index
            Buffer.BlockCopy(BitConverter.GetBytes(idx), 0, buffer, 9, 4);
            // data ref
            Buffer.BlockCopy(Encoding.UTF8.GetBytes(dataRef + "\0"), 0, buffer, 13, dataRef.Length+1);
            return buffer;
        }
        /// <summary>
        /// Each char is cast to a byte, so only characters below 256 keep their value. The packet
        /// has no fixed length: "sim/x" gives 4 + 1 + 5 + 1 = 11 bytes.
        /// </summary>
        private static byte[] BuildCMNDPacket(string command)
        {
            List<byte> BList = new List<byte>();
            foreach (char C in "CMND") { BList.Add((byte)C); }
            BList.Add((byte)0);
            foreach (char C in command) { BList.Add((byte)C); }
            BList.Add((byte)0);
            return BList.ToArray();
        }
        private static byte[] BuildQUITPacket()
        {
            // QUIT are 5 bytes in length: 
            List<byte> BList = new List<byte>();
            foreach (char C in "QUIT") { BList.Add((byte)C); }
            BList.Add((byte)0);
            return BList.ToArray();
        }
        /// <summary>
        /// A reply is a 5-byte header followed by 8-byte records, each an int index and a float
        /// value. The loop bound (Length-5)/4 is larger than the record count, so the start check
        /// and the zero-index break end it. For a 21-byte packet, records start at 5 and 13, and
        /// I=2 gives start 21, which is skipped.
        /// </summary>
        private void ReceiveData(IAsyncResult ar)
        {
            if (this.StopListening) { return; }
            try {
                // EndReceive replaces xpEndpoint with the address the packet came from.
                Byte[] buffer = this.receiver.EndReceive(ar, ref this.xpEndpoint);
                if (Encoding.ASCII.GetString(buffer, 0, 4).Equals("RREF"))
                {
                    for (int I = 0; I < (buffer.Length - 5) / 4; I++)
                    {
                        int start = 5 + I * 8;
                        if (start < buffer.Length)
                        {
                            int idx = BitConverter.ToInt32(buffer, start);
                            // No subscription uses index 0, so zeroed padding ends the parse.
                            if (idx == 0) { break; }
                            lock (this.RequestedDrefs)
                            {
                            if (this.RequestedDrefs.ContainsKey(idx))
                            {
                                // A reply clears the pending entry, which stops the timer from
                                // re-requesting it.
                                this.RequestedDrefs.Remove(idx);
                            }
                            }
                            DataRef D;
                            if (DataRefsByIndex.TryGetValue(idx, out D))
                            {
                                float val = BitConverter.ToSingle(buffer, start + 4);
                                // D.value is the same object stored in SimVarCache.LocalVariables,
                                // so readers of that entry see the new value.
                                if (val != D.value.dVal)
                                {
                                    D.value.dVal = val;
                                }
                                // A one-shot request is cancelled as soon as its first value
                                // arrives.
                                if (D.once)
                                {
                                    CancelDataRef(D.drefName, idx);
                                }
                            }
                            else if (StringDataRefsByIndex.TryGetValue(idx, out D))
                            {
                                // Each character element arrives as a float code, which
                                // Convert.ToInt32 rounds before the cast to char.
                                float cval = BitConverter.ToSingle(buffer, start + 4);
                                if (!D.value.stringComplete){
                                    if (!D.AddCharacter((char)Convert.ToInt32(cval)))
                                    {
                                        // When AddCharacter returns false for a one-shot request,
                                        // every element subscription is cancelled under the shared
                                        // index.
                                        if (D.once)
                                        {
                                            for (int I1 = 0; I1 < D.strlen; I1++)
                                            {
                                                CancelDataRef(D.drefName + "[" + I1.ToString() + "]", idx);
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
			catch
			{ }
            // Receiving is re-armed after every packet, even one whose handling failed.
            if (!this.StopListening)
            {
                // If re-arming throws, for example on a disposed socket, the error is swallowed
                // and no further packets are read.
                try { this.receiver.BeginReceive(ReceiveData, null); }
                catch { }
            }
        }
        /// <summary>
        /// Sends synchronously and drops the packet without error while not connected.
        /// </summary>
        private void SendData(byte[] data)
        {
            if (this.sender != null)
            {
                this.sender.Send(data, data.Length);
            }
        }
        private void SentData(IAsyncResult ar)
        {
            if (!this.StopListening){
                this.sender.EndSend(ar);
            }
        }
        /// <summary>
        /// The cache key is "(DREF:name)", or "(DREF:name, String)" when the unit starts with
        /// "String". A unit of "String16" registers a string dataref with strlen 16. A bare
        /// "String" is registered as numeric, though its key still carries the String suffix.
        /// </summary>
        public void AddDataRef(string datumName, string unit)
        {
            string varStr = "(DREF:" + datumName + ((unit.StartsWith("String")) ? ", String)" : ")");
            if (!SimVarCache.LocalVariables.ContainsKey(varStr))
            {
                Int32 idx;
                // A known name, even one registered under a different unit, only adds a key that
                // points to the existing value object.
                if (DataRefIndex.TryGetValue(datumName, out idx))
                {
                    DataRef D;
                    if (StringDataRefsByIndex.TryGetValue(idx, out D))
                    {
                        SimVarCache.LocalVariables.Add(varStr, D.value);
                    }
                    else if (DataRefsByIndex.TryGetValue(idx, out D))
                    {
                        SimVarCache.LocalVariables.Add(varStr, D.value);
                    }
                }
                else
                {
                    if ((unit.StartsWith("String")) && (unit.Length > 6)){
                        DataRef D = new DataRef(datumName);
                        D.value = new LVarValue("");
                        D.value.varStr = varStr;
                        SimVarCache.LocalVariables.Add(varStr, D.value);
                        StringDataRefsByIndex.Add(this.drefIndex, D);
                        DataRefIndex.Add(datumName, this.drefIndex);
                        // int.Parse throws when the text after "String" isn't a number. In that
                        // case the dataref is already registered and the index isn't advanced.
                        D.strlen = int.Parse(unit.Substring(6));
                        this.drefIndex++;
                    }else {
                        DataRef D = new DataRef(datumName);
                        D.value = new LVarValue(0.0);
                        D.value.varStr = varStr;
                        DataRefIndex.Add(datumName, this.drefIndex);
                        SimVarCache.LocalVariables.Add(varStr, D.value);
                        DataRefsByIndex.Add(this.drefIndex, D);
                        this.drefIndex++;
                    }
                }
            }
        }
        /// <summary>
        /// Looks up DataRefIndex, so the argument must be the dataref name given to AddDataRef, not
        /// the cache key. Unknown names are ignored. String requests reset the value and subscribe
        /// each element at the string rate, but they aren't tracked for re-requesting. Numeric
        /// requests are sent and tracked in RequestedDrefs.
        /// </summary>
        public void GetDataRef(string varStr, Boolean once)
        {
            int idx;
            if (DataRefIndex.TryGetValue(varStr, out idx))
            {
                DataRef D;
                if (StringDataRefsByIndex.TryGetValue(idx, out D))
                {
                    D.value.stringComplete = false;
                    D.value.strVal = "";
                    D.once = once;
                    for (int I = 0; I < D.strlen; I++)
                    {
                        string name = D.drefName + "[" + I.ToString() + "]";
                        this.RequestDataRef(name, this.profile.XPlaneStringUpdate, idx);
                    }
                }
                else if (DataRefsByIndex.TryGetValue(idx, out D))
                {
                    D.once = once;
                    this.RequestDataRef(D.drefName, this.profile.XPlaneNumUpdate, idx);
                    D.requested = DateTime.Now;
                    lock (this.RequestedDrefs)
                    {
                    if (!this.RequestedDrefs.ContainsKey(idx))
                    {
                        this.RequestedDrefs.Add(idx, D);
                    }
                    }
                }
            }
        }
        /// <summary>
        /// Subscribes dref at freq under index, so replies carry that index.
        /// </summary>
        private void RequestDataRef(string dref, int freq, Int32 index)
        {
            SendData(
                XPlaneInterface.BuildRREFPacket(dref, freq, index));
        }
        /// <summary>
        /// Sends the zero-frequency form of the subscription for the same name and index.
        /// </summary>
        public void CancelDataRef(string dref, Int32 index)
        {
            SendData(
                XPlaneInterface.BuildCancelPacket(dref, index));
        }
        public void SetDataRef(string dref, int value)
        {
            SendData(
                XPlaneInterface.BuildDREFPacket(dref, value));
        }
        /// <summary>
        /// The double is narrowed to float before packing.
        /// </summary>
        public void SetDataRef(string dref, double value)
        {
            SendData(
                XPlaneInterface.BuildDREFPacket(dref, (float)value));
        }
        /// <summary>
        /// Sends a CMND packet for the command path.
        /// </summary>
        public void SendCommand(string cmnd)
        {
            SendData(
                XPlaneInterface.BuildCMNDPacket(cmnd));
        }
    }
}

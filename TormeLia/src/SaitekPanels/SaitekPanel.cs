using System;
using System.Collections.Generic;
using System.Windows.Threading;
using HidLibrary;


namespace TormeLia.SaitekPanels
{
    public abstract class SaitekPanel
    {
        public HidDevice device;
        public SaitekHardwareConfiguration myConfig;
        public bool[] SingleClickEncoders = new bool[2];

        //Shared...
        protected bool hasInput;
        protected bool hasDisplay;
         protected byte[] displayBuffer;
        protected int bufferSize;
        protected SimulatorDataStore dataStore;
        protected Definitions profile;
        
        //events
        protected bool firstInput;
        protected bool firstOutput;
        int lastHashCode = 0;
        protected bool _attached;
        DispatcherTimer inputTimer;
        protected byte[] lastOutputbuffer;

        protected bool initialized;
        protected bool displayOn;
        protected bool forceDisplayUpdate;

        protected List<SAITEK_EVENTS> overrideEvents = new List<SAITEK_EVENTS>();
        //---------------------END VARIABLE DECLARATIONS -------------

        public SaitekPanel(HidDevice device, bool hasDisplay, bool hasInput)
        {
            if (device != null)
            {
                this.device = device;
                this.hasDisplay = hasDisplay;
                this.hasInput = hasInput;
                bufferSize = device.Capabilities.FeatureReportByteLength;

                // A report length of 0 or 1 is raised to 2 so the display buffers always have at
                // least two bytes.
                if (bufferSize <= 1) bufferSize = 2; //padding out to Saitek spec....

                displayBuffer = new byte[bufferSize];
                // Kept as the same size as displayBuffer so BufferChanged can index both with one
                // loop.
                lastOutputbuffer = new byte[bufferSize];

                dataStore = SimulatorDataStore.Instance;
                profile = Definitions.Instance;

                profile.StartupLog("Saitek Panel FeatureBuffer size: " + device.Capabilities.FeatureReportByteLength.ToString());

                //init our display Timer...
                inputTimer = new DispatcherTimer();
                // Display refresh runs every 60 ms on the dispatcher thread.
                inputTimer.Interval = new TimeSpan(0, 0, 0, 0, 60);     // ms
                inputTimer.Tick += inputTimer_Tick;
            }

        }

        #region Handlers

        /// <summary>
        /// A write is sent only on the first tick, when forced, or when the buffer differs from the
        /// last one written. Any exception is swallowed so the timer keeps running.
        /// </summary>
        private void inputTimer_Tick(object sender, EventArgs e) //timer event
        {
            try
            {
                if (hasDisplay)
                {
                    SetDisplayBuffer();  //pass custom button states if need be...
                    if (firstOutput || forceDisplayUpdate ||  BufferChanged())
                    {
                        device.WriteFeatureData(displayBuffer);
                        firstOutput = false;
                        forceDisplayUpdate = false;
                    }
                }

            }
            catch { }
        }

        #endregion
        #region Connection control

        public void Connect()
        {
            if (!device.IsOpen)
            {
                device.OpenDevice();
                // A freshly opened device needs its input state read again, so the next Initialize
                // takes the first-read path.
                initialized = false;
            }

            device.Inserted += new HidLibrary.InsertedEventHandler(DeviceAttachedHandler);
            device.Removed += new HidLibrary.RemovedEventHandler(DeviceRemovedHandler);
            device.MonitorDeviceEvents = true;
        }

        /// <summary>
        /// Need to read the input state of the device first on startup, and send that data to the sim.
        /// </summary>
        public void Initialize()  //You must call this to initialize a panels state
        {
            // The first call reads the current switch positions. Later calls only restore output
            // through Revive.
            if (initialized == false)
            {
                initialized = true;
                // The timer is stopped while the state is read so a display write cannot overlap
                // the read.
                inputTimer.Stop();
                //wait 1 extra 'Tick' on connection to read input state so we know where device is...

                if (this is RadioPanel || this is  MultiPanel)
                {
                    byte[] data;

                    device.ReadFeatureData(out data, 0);//tell it what state it was when it was powered off
                    // Feature data is trimmed to bytes 1 to 3, leaving out byte 0, to match the
                    // 3-byte layout ProcessInput expects. Shorter data passes three zeros instead.
                    byte[] tmpData = new byte[3] { 0, 0, 0 };
                    if (data.Length > 3)
                    {
                        tmpData[0] = data[1]; tmpData[1] = data[2]; tmpData[2] = data[3];
                    }
                    ProcessInput(tmpData); 
                }
                else if (this is SwitchPanel) {
                    var rpt = device.ReadReportSync(0);
                    if (rpt != null)
                    {
                        ProcessInput(rpt.Data);
                    }
                }
            }
            else
            { //whatever panel is needed to restore the OutputBuffer by polymorphism....
                Revive();
            }

            inputTimer.Start();

            if (hasInput)
            {
                // Starts the asynchronous read chain that OnReport keeps going.
                device.ReadReport(OnReport);
            }


        }

        protected abstract void Revive();

        public void Disconnect()
        {
            // Stopped first so no tick writes to the display while it is being turned off.
            inputTimer.Stop();

            if (device != null)
            {
                TurnOffDisplay();

                ShutDown();

                device.Inserted -= DeviceAttachedHandler;
                device.Removed -= DeviceRemovedHandler;
                device.MonitorDeviceEvents = false;
            }
        }

        protected abstract void ShutDown();

        public void SetOverrideEvents(List<SAITEK_EVENTS> overrideEvents)
        {
            // The list is copied so later changes to the caller's list have no effect here.
            this.overrideEvents.Clear();
            this.overrideEvents.AddRange(overrideEvents);
        }

        #endregion
        #region Input Commands

        protected abstract void ProcessInput(byte[] data); //must override in class

        void OnReport(HidReport report)
        {
            // Returning here ends the read chain, so reads stop for good until Initialize is
            // called again.
            if (!_attached || report == null || report.Data == null) { return; }

            try
            {
                //load report.data into the Hashcode if found equate pressed
                int tmpHash = this.BufferHashCode(report.Data);

                //only read report.Data if buffer has changed & get firstInput
                if (firstInput || tmpHash != lastHashCode)
                {
                    firstInput = false;
                    lastHashCode = tmpHash;

                    ProcessInput(report.Data);
                }
            }
            catch { }

            //reassign handler to monitor next report
            device.ReadReport(OnReport); 
        }

        private void DeviceAttachedHandler()
        {
            _attached = true;
        }

        private void DeviceRemovedHandler()
        {
            _attached = false;
        }

        /// <summary>
        /// Adds the unsigned byte values, so the result is at most 255 times the array length.
        /// </summary>
        private int BufferHashCode(byte[] arr)
        {
            int result = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                result += arr[i];  //simple SUM
            }
            return result;
        }

        /// <summary>
        /// Reads the bytes big-endian. For example {1,2,3} gives 65536 + 512 + 3 = 66051. Any
        /// length other than 1 to 3 gives 0.
        /// </summary>
        protected int GetIntFromInputBuffer(byte[] data)
        {
            int intVal = 0;
            switch (data.Length)
            {
                case 3:
                    intVal = (data[0] * 65536) + (data[1] * 256) + data[2];
                    break;
                case 2:
                    intVal = (data[0] * 256) + data[1];
                    break;
                case 1:
                    intVal = data[0];
                    break;
            }

            return intVal;
        }
        #endregion
        #region Output Handlers

        /// <summary>
        /// Also copies displayBuffer into lastOutputbuffer, so calling it marks the current
        /// contents as seen whether or not they are written.
        /// </summary>
        protected bool BufferChanged()
        {
            bool bufferChanged = false;
           
                for (int i = 0; i < displayBuffer.Length; i++)
                {
                    // Once a difference is found the loop still runs to the end to finish the
                    // copy.
                    if (displayBuffer[i] != lastOutputbuffer[i] && !bufferChanged) //speed things up when it has been set once...
                    {
                        bufferChanged = true;
                    }
                    lastOutputbuffer[i] = displayBuffer[i];
                }

            return bufferChanged;
        }

        protected void WriteBufferToConsole(byte[] arr)
        {
            //prints out the Feature buffer bytes for debugging
            string str = "";
            foreach (byte b in arr)
            {
                str += b.ToString() + ", ";
            }

            Definitions profile = Definitions.Instance;
            profile.StartupLog(device.Attributes.ProductId.ToString() + ": " + str);
        }

        protected abstract void SetDisplayBuffer();

        /// <summary>
        /// Each panel knows how to clear itself so it is abstracted.....
        /// </summary>
        protected abstract void ClearDisplay();
        #endregion

        protected abstract void TurnOffDisplay(); //each panel can overload this and lock the screen....

        //public methods each panel must implement...
        public abstract List<SaitekEvent> GetDefaultAssignments();
        public abstract List<SaitekVariable> GetAvailableVariables();


    }
}

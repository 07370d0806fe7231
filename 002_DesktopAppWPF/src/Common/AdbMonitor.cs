/*
 * Keeps one process-wide monitor of Android Debug Bridge devices. GetInstance creates it once with
 * an optional listener, and creation starts a thread-pool task that obtains the bridge for
 * ADB_PATH and registers that listener. Device lookups fetch the bridge again on each call and
 * return null when it or the device is unavailable. Release unregisters the listener and stops the
 * bridge, and Restart runs Release and then Start.
 */
using BriveriaDdmLib;
using System;
using System.Collections.Generic;
using System.Threading;

namespace DesktopAppWPF.Common
{
    class AdbMonitor
    {
        private static AdbMonitor mInstance = null;
        private static Object mMutexObj = new object();
        private AndroidDebugBridge.IDeviceChangeListener mDeviceChangeListener;

        /// <summary>
        /// Start runs in the constructor, so registration begins as soon as the instance exists.
        /// </summary>
        private AdbMonitor(AndroidDebugBridge.IDeviceChangeListener listener)
        {
            mDeviceChangeListener = listener;
            Start();
        }

        public void Start()
        {
            // The work is queued, so Start returns before the bridge is set up, and lookups made
            // right away may not find it yet. Exceptions in the task are only logged.
            ThreadPool.QueueUserWorkItem(arg =>
            {
                try
                {
                    AndroidDebugBridge bridge = AndroidDebugBridge.GetBridge(Constant.ADB_PATH);
                    if (mDeviceChangeListener != null)
                    {
                        AndroidDebugBridge.AddDeviceChangeListener(mDeviceChangeListener);
                    }
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine("AndroidDebugBridge init exception:" + ex.Message);
                }
            });
        }

        public void Restart()
        {
            this.Release();
            this.Start();
        }

        /// <summary>
        /// Double-checked locking means only the first call creates the instance and uses its
        /// listener; arguments to later calls are ignored.
        /// </summary>
        public static AdbMonitor GetInstance(AndroidDebugBridge.IDeviceChangeListener listener = null)
        {
            if (mInstance == null)
            {
                lock (mMutexObj)
                {
                    if (mInstance == null)
                    {
                        mInstance = new AdbMonitor(listener);
                    }
                }
            }
            return mInstance;
        }

        /// <summary>
        /// Serials are compared ignoring case, and the first match is returned. Exceptions are
        /// swallowed, so a failure, like a miss, ends in a logged null.
        /// </summary>
        public Device GetDevice(string deviceSerial)
        {
            try
            {
                AndroidDebugBridge bridge = AndroidDebugBridge.GetBridge(Constant.ADB_PATH);
                if (bridge != null)
                {
                    List<Device> deviceList = bridge.GetDevices();
                    foreach (Device device in deviceList)
                    {
                        if (device.Serial.Equals(deviceSerial, StringComparison.OrdinalIgnoreCase))
                        {
                            return device;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            MyDebug.WriteLine("GetDevice return null with serial num:" + deviceSerial);
            return null;
        }

        /// <summary>
        /// Returns null rather than an empty list when the bridge is unavailable or throws.
        /// </summary>
        public List<Device> GetAllDevices()
        {
            try
            {
                AndroidDebugBridge bridge = AndroidDebugBridge.GetBridge(Constant.ADB_PATH);
                if (bridge != null)
                {
                    return bridge.GetDevices();
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("GetAllDevices return null because cannot get bridge,ex:" + e.Message);
            }
            return null;
        }

        /// <summary>
        /// The listener is removed before the bridge is stopped. An exception in either step is
        /// logged, and the rest of the try block is skipped.
        /// </summary>
        public void Release()
        {
            try
            {
                if (mDeviceChangeListener != null)
                {
                    AndroidDebugBridge.RemoveDeviceChangeListener(mDeviceChangeListener);
                }
                var bridge = AndroidDebugBridge.GetBridge(Constant.ADB_PATH);
                bridge.Stop();
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("AndroidDebugBridge terminate exception:" + e.Message);
            }
        }
    }
}

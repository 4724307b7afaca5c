/*
 * Collects the updatable devices reported by FwUpdateAPI's WMI query. LoadUpdatableDevices polls up
 * to three times, 15 seconds apart, while the query returns nothing. It stores only the devices
 * whose Updatable flag is set, and GetUpdatableDevices returns that same list.
 */
using System.Collections.Generic;
using System.Linq;
using FwUpdateAPI;
using System.Threading;

namespace ThunderboltUpdater
{
    public class TbtDevices
    {
        private List<SdkTbtDevice> m_devices;

        public TbtDevices()
        {
            m_devices = new List<SdkTbtDevice>();
        }

        public List<SdkTbtDevice> GetUpdatableDevices()
        {
            return m_devices;
        }

        /// <summary>
        /// Returns true as soon as any device is reported, even if none is updatable, in which case
        /// the list is left empty. Any exception stops the polling and returns false with the list
        /// untouched.
        /// </summary>
        public bool LoadUpdatableDevices()
        {
            bool result = false;

            int attempts = 3;
            int sleepTime = 15000; //15 seconds
            while (attempts > 0)
            {
                try
                {
                    var spwmiDevices = SdkTbtDevice.GetDevicesFromWmi();

                    // condition: controller enable
                    if (spwmiDevices.Any())
                    {
                        var updatableDevices = spwmiDevices.Where(device => device.Value.Updatable);

                        m_devices.Clear();
                        foreach (var device in updatableDevices)
                        {
                            m_devices.Add(device.Value);
                        }
                        result = true;
                        break;
                    }
                    else
                    {
                        Thread.Sleep(sleepTime);
                    }
                }
                catch
                {
                    break;
                }
                finally
                {
                    attempts--;
                }
            }

            return result;
        }
    }
}

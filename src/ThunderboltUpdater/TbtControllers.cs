/*
 * Collects the controllers reported by FwUpdateAPI's WMI query into a list that callers read after
 * loading. LoadControllers polls up to three times with 15-second pauses while the query returns
 * nothing. It keeps the controllers from the first non-empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FwUpdateAPI;
using System.Threading;

namespace ThunderboltUpdater
{
    public class TbtControllers
    {
        /// <summary>
        /// Only LoadControllers fills this list. GetControllers hands out this same list, so a
        /// later load changes what earlier callers hold.
        /// </summary>
        private List<SdkTbtController> m_controllers;

        public TbtControllers()
        {
            m_controllers = new List<SdkTbtController>();
        }

        public List<SdkTbtController> GetControllers()
        {
            return m_controllers;
        }

        /// <summary>
        /// Returns true once a non-empty result is stored. After three empty results, about 45
        /// seconds of waiting, it returns false and leaves the list unchanged. Exceptions from the
        /// query are rethrown once the finally block has counted the attempt.
        /// </summary>
        public bool LoadControllers()
        {
            bool result = false;

            int attempts = 3;
            int sleepTime = 15000; //15 seconds
            while (attempts > 0)
            {
                try
                {
                    var spwmiControllers = SdkTbtController.GetControllersFromWmi();
                    // condition: controller enable
                    if (spwmiControllers.Any())
                    {
                        // Clearing first keeps only the latest result when the method is called
                        // again.
                        m_controllers.Clear();
                        foreach (var controller in spwmiControllers)
                        {
                            m_controllers.Add(controller.Value);
                        }
                        result = true;
                        break;
                    }
                    else
                    {
                        Thread.Sleep(sleepTime);
                    }
                }
                catch (Exception e)
                {
                    throw e;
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

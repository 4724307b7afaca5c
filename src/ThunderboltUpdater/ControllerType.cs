/*
 * Declares the two kinds of controller, host and device.
 */
using FwUpdateAPI;

namespace ThunderboltUpdater
{
    internal enum ControllerType { host, device };

   

}

/*
 * Internal callbacks that a connection receives when its device is plugged, is being lost, or has
 * been lost.
 */
using System.Runtime.InteropServices.ComTypes;

namespace ZALRELIN.Device
{
    /// <summary>内部标记</summary>
    internal interface IConnectionPlugManager
    {
        void OnPlugged();
        void OnLosted();
        void OnLosting();
    }
}

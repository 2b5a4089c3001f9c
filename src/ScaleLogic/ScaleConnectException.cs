/*
 * Signals that the scale could not be opened on the given port.
 */
using System;

namespace Get.Front.DalmeNix.ScaleLogic
{
    public class ScaleConnectException : Exception
    {
        public ScaleConnectException(string message) : base(message)
        {
        }
    }
}

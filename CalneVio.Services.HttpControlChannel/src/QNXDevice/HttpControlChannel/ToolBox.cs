/*
 * Tests whether text converts to a 64-bit integer by calling Convert.ToInt64 and treating any
 * exception as false.
 */
using System;

namespace CalneVio.Services.QNXDevice.HttpControlChannel
{
    public static class ToolBox
    {
        public static bool IsInt64(String numericStr)
        {
            try
            {
                // A null string converts to zero here, so IsInt64(null) returns true.
                Int64 i = System.Convert.ToInt64(numericStr);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

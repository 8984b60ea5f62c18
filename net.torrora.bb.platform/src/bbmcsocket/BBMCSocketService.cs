/*
 * Declares a class with no fields, holding only a parameterless constructor that does nothing.
 */
namespace net.torrora.bb.platform.bbmcsocket
{
    public class BBMCSocketService
    {
        public BBMCSocketService() { }
    }
}

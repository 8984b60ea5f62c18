/*
 * Declares a stateless class whose only member is an empty constructor.
 */
namespace net.torrora.bb.platform.asds.network
{
    public class SDNClientImpl
    {
        public SDNClientImpl() { }
    }
}

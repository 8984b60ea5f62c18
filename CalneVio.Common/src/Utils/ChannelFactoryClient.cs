/*
 * Hands out WCF channels for contract T over a named-pipe binding to one endpoint address. The
 * first successful TryGetChannel creates and opens a ChannelFactory, and later calls reuse it to
 * create more channels. Failures during creation are reported as a false result instead of an
 * exception. Dispose(true) closes the factory, falling back to Abort when closing fails.
 */
using System;
using System.ServiceModel;
using Torrora.Common.Utilities;

namespace CalneVio.Common.Utils
{
  public class ChannelFactoryClient<T> : DisposableBase where T : class
  {
    ChannelFactory<T> _channelFactory;
    string _endpointAddress;

    public ChannelFactoryClient(string endpointAddress) 
    {
      _endpointAddress = endpointAddress;
    }

    public bool TryGetChannel(out T channel)
    {
      channel = default(T);
      try {
        if (_channelFactory==null) 
        {
          // The string is a binding configuration name, so the application configuration must
          // define a netNamedPipeBinding with that name.
          _channelFactory = new ChannelFactory<T>(new NetNamedPipeBinding("NamedPipeBinding"),
                                                 new EndpointAddress(_endpointAddress));
          _channelFactory.Open();
        }
     
        channel = _channelFactory.CreateChannel();
        
        ((IContextChannel)channel).OperationTimeout = TimeSpan.MaxValue;
        return true;
      }
      catch(Exception) {
      }
      return false;
    }

    protected override void Dispose(bool disposing)
    {
      // There is nothing to release on the finalizer path or when no channel was ever requested.
      if (!disposing || _channelFactory==null) 
        return;

      try {
        // Communication and timeout failures are absorbed after Abort; any other exception aborts
        // the factory and is then rethrown to the caller.
        _channelFactory.Close();
      }
      catch (CommunicationException) {
        _channelFactory.Abort();
      }
      catch (TimeoutException) {
        _channelFactory.Abort();
      }
      catch (Exception) {
        _channelFactory.Abort();
        throw;
      }
    }
  }
}

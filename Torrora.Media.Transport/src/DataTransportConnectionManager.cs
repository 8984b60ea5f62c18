using Torrora.Media.Transport.Commands;

namespace Torrora.Media.Transport
{
	/// <summary>
	/// Provides the shared command helper used by the data transport commands.
	/// </summary>
	public class DataTransportConnectionManager
	{
	    private CommandHelper _commandHelper;

	    public CommandHelper CommandHelper
	    {
	        get
	        {
	            // The lock makes the lazy creation hand out one helper per manager even with
	            // several threads asking at once.
	            lock (typeof(CommandHelper))
	            {
	                if (_commandHelper == null)
	                {
	                    _commandHelper = new CommandHelper();
	                }
	                
	                return _commandHelper;
	            }
	        }
	    }
	}
}

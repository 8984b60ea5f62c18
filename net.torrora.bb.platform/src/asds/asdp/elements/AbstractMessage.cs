using net.torrora.bb.platform.asds.asdp;
using net.torrora.bb.platform.utility;
using net.torrora.bb.platform.utility.tle;
using System.Threading;

namespace net.torrora.bb.platform.asds.asdp.elements
{
	/// <summary>
	/// This is the abstract base class from which all messages passed between
	/// the SDN client and the server are derived.  This class does not do anything
	/// to marshal itself and therefore expects the derived class to do so. 
	/// 
	/// Messages are made up of Transport Encoding (TLE) objects
	/// </summary>
	public abstract class AbstractMessage:IMessage, TLEObject
	{
		/// <summary>
		/// Instructs the setup of a unique transaction identifier for this message
		/// </summary>
		public const int TRANSACTION_AUTO_GENERATE = -1;

		/// <summary>
		/// Set only by the constructor and never written to or read from the stream, so a message
		/// rebuilt by readFrom always reports false.
		/// </summary>
		private bool isPersistable;
		private int transactionId;
		private bool isRequest;
		/// <summary>
		/// The listener and the response live only in this process; neither is serialized, so a
		/// rebuilt message has no listener until code supplies one.
		/// </summary>
		private IMessageListener listener;
		private IMessage response;

		/// <summary>
		/// Waiting object for event signalled from onResponseMessage handling.
		/// </summary>
		private readonly AutoResetEvent _responseReceived;

		/// <summary>
		/// Default constructor required for TLE reification
		/// </summary>
		public AbstractMessage()
		{
			// Starts unsignalled so that waitOnResponse blocks until onResponseMessage runs. It is
			// auto-reset, so one Set releases one waiter, and later waits block again until the
			// next response.
			_responseReceived = new AutoResetEvent(false);
		}

		/// <summary>
		/// Constructor for a non-persistable message
		/// </summary>
		public AbstractMessage(int transactionId, IMessageListener listener, bool isRequest):this(transactionId, false, listener, isRequest)
		{
		}

		/// <summary>
		/// Constructor for a message with the given transaction, persistence, listener and direction
		/// </summary>
		public AbstractMessage(int transactionId, bool isPersistable, IMessageListener listener, bool isRequest):this()
		{
			this.isRequest = isRequest;
			this.listener = listener;
			// TRANSACTION_AUTO_GENERATE (-1) is swapped for a fresh ID from UIDGenerator. Any
			// other value, including other negatives such as -2, is stored unchanged.
			this.transactionId = (transactionId == TRANSACTION_AUTO_GENERATE) ? UIDGenerator.getIntUID() : transactionId;
			this.isPersistable=isPersistable;
		}

		/// <summary>
		/// Returns the tranaction ID associated with the message
		/// </summary>
		public virtual int getTransactionId()
		{
			return this.transactionId;
		}

		/// <summary>
		/// Indicates whether this message should be allowed to expire and be on occasion purged
		/// from the queue
		/// </summary>
		public virtual bool getIsPersistable()
		{
			return this.isPersistable;
		}

		/// <summary>
		/// Indicates whether the current message is a request message or a response message
		/// </summary>
		public virtual bool getIsRequest()
		{
			return this.isRequest;
		}

		/// <summary>
		/// Receives the message that was a response (if any) to the current message
		/// This should only be used on a Message that was sent as as a query to
		/// obtain information directly using the ASDP messaging interface.
		/// </summary>
		/// <returns></returns>
		public virtual IMessage getResponse()
		{
			return this.response;
		}

		/// <summary>
		/// Allows a listener object to fulfill the MessageListener interface to expect to receive the 
		/// asynchronous response to a message.
		/// Note that some messages don't expect a response, and will simply ignore their response listener.
		/// The ready indicates that the response is ready for the invoking object to obtain by calling getResponse
		/// /// 
		/// </summary>
		/// <param name="response">The response message to receive (if any) </param>
		public virtual void onResponseMessage(IMessage response)
		{
			// The response is stored before the listener is called and before the event is set, so
			// both the listener and a released waiter can already read it through getResponse.
			this.response=response;
			if (this.listener!=null)this.listener.onASDPMessageEvent(IMessageListener.RESPONSE_RECEIVED,this,response);

			//Signal response received event.
			_responseReceived.Set();
		}

		/// <summary>
		/// Wait for a response message from the server.
		/// </summary>
		public virtual void waitOnResponse()
		{
			// Waits with no timeout; if no response ever arrives, the caller blocks indefinitely.
			_responseReceived.WaitOne();
		}

		/// <summary>
		/// Gets the unique class ID of the TLE-formattable object to be received
		/// </summary>
		/// <returns>
		/// The unique class ID of this object
		/// </returns>
		public abstract long getTLESerialUID();

		/// <summary>
		/// Reinflates the object from the TLE reader
		/// </summary>
		/// <param name="tleReader">
		/// The TLE reader object to deserialize messages
		/// </param>
		/// <exception cref="TLEFormatException">
		/// which is a subclass of IOException
		/// </exception>
		/// <exception cref="IOException">
		/// which is a subclass of IOException
		/// </exception>
		public virtual void readFrom(TLEReader tleReader)
		{
			// The base fields end at their own END tag. Subclasses call this first and then read
			// their own tagged block, so each message is two END-terminated blocks in a row.
			bool complete=false;
			while (complete==false)
			{
				switch (tleReader.readTag())
				{
					case TLEBase.END:
						complete=true;
						break;
					case 1:
						this.transactionId=tleReader.readInt();
						break;
					case 2:
						this.isRequest=tleReader.readBoolean();
						break;
					default:
						//discard(read) all tags and data that weare not prepared to interpret
						tleReader.skip();
						break;
				}
			}
		}

		/// <summary>
		/// Serializes this object into the tleWriter stream
		/// </summary>
		/// <param name="tleWriter">
		/// The buffer into which this object will serialize itself
		/// </param>
		/// <exception cref="IOException">
		/// which is subclassed with TLE Format Exceptions
		/// </exception>
		public virtual void writeTo(TLEWriter tleWriter)
		{
			// The tag numbers and the trailing END have to match readFrom exactly, because
			// subclasses expect the reader to sit just after this END.
			tleWriter.writeInt(1,this.transactionId);
			tleWriter.writeBoolean(2,this.isRequest);
			tleWriter.writeTag(TLEBase.END);
		}
	}
}

/*
 * Runs a discovery agent that listens for UDP datagrams on two fixed ports and answers the
 * requests inside them. Each datagram is queued on one shared event handler and decoded into ASDP
 * envelopes. Each envelope is then re-queued on an event handler kept per source connection point.
 * Handling an envelope answers scan, list-services and register-service requests from an in-memory
 * service table, and all replies for that envelope go back in one envelope over a new TCP
 * connection. A single agent lives in the global object registry: register builds and starts it on
 * first use, and stop interrupts its threads and clears the entry. The per-peer handler map and
 * the listener list are locked on the collection itself whenever they are read or changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.IO;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;

namespace net.torrora.bb.platform.asds.network
{
    /// <summary>
    /// This class also encapsulate the TCP/IP layer functionalities. It uses
    /// a thread to listen broadcast message from ISDNClients. It communicates
    /// with its registered listeners.
    /// </summary>
    public class SDNAgentImpl : ISDNAgent
    {
        /// <summary>
        /// UDP ports the agent listens on. Index i of broadcastSockets and broadcastThreads belongs
        /// to port i. The first entry is also the port advertised in the service connection point.
        /// </summary>
        private static int[] broadcastPorts = { 4481, 4482 };

        /// <summary>
        /// Pause between attempts in selectServiceCP, in seconds. It is multiplied by 1000 for
        /// Thread.Sleep, so 5 gives a 5000 ms wait.
        /// </summary>
        private static int DELAY_TIME_SEC = 5;

        /// <summary>
        /// One bound UDP socket per port, or null where binding failed. startBroadcastThread starts
        /// a thread only for non-null slots.
        /// </summary>
        private UdpClient[] broadcastSockets = new UdpClient[broadcastPorts.Length];
        /// <summary>
        /// Receive threads created by startBroadcastThread. stop interrupts each non-null entry.
        /// </summary>
        private BroadcastServiceInterfaceThread[] broadcastThreads  = new BroadcastServiceInterfaceThread[broadcastPorts.Length];


        /// <summary>
        /// Shared queue fed by every UDP receive thread, so datagrams from all ports are decoded by
        /// this one handler rather than by a handler per port.
        /// </summary>
        private net.torrora.bb.platform.utility.eventhandler.EventHandler eventHandler;

        /// <summary>
        /// Holds WeakReference wrappers around ISDNAgentEventListener objects. Collected entries
        /// are removed while listeners are notified.
        /// </summary>
        private System.Collections.ArrayList listeners;
        
        /// <summary>
        /// Maps ConnectionPoint.ToString() to the EventHandler that queues work for that peer.
        /// Entries are created on demand by getEventHandlerFor and removed one by one by
        /// onRemoveEventHandlerEvent.
        /// </summary>
        private Hashtable sddCPEventHandler;

        /// <summary>
        /// Clients seen through scan requests, keyed by ConnectionPoint.ToString(). A repeat scan
        /// from the same point replaces the entry. notifyAllClientsWithEvent sends to every value.
        /// </summary>
        private Hashtable sddCPMap;

        /// <summary>
        /// UID compared against incoming envelopes and stamped on replies. When it is null, the
        /// comparison is turned off.
        /// </summary>
        private String serverUID;

        /// <summary>
        /// Local connection point built by selectServiceCP. It is the source address of every
        /// outgoing envelope and the template for scan responses.
        /// </summary>
        private net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint serviceCP;
    
        /// <summary>
        /// Registered service properties under flattened keys of the form class.instance.property,
        /// searched by list-services requests.
        /// </summary>
        private Hashtable servicesDepot;

        /// <summary>
        /// Registers the ASDP element types with TLEClassFactory and creates the empty collections.
        /// No socket is bound and no thread is started until run is called.
        /// </summary>
        public SDNAgentImpl(String serverUID)
        {

            // Init TLEClassFactory
            net.torrora.bb.platform.utility.tle.TLEClassFactory.init();
            // Register Predefined types
            net.torrora.bb.platform.utility.tle.TLEClassFactory.registerClass(typeof(net.torrora.bb.platform.asds.asdp.elements.ASDPEnvelope));
            net.torrora.bb.platform.utility.tle.TLEClassFactory.registerClass(typeof(net.torrora.bb.platform.asds.asdp.elements.ListServicesMessage));
            net.torrora.bb.platform.utility.tle.TLEClassFactory.registerClass(typeof(net.torrora.bb.platform.asds.asdp.elements.NotificationMessage));
            net.torrora.bb.platform.utility.tle.TLEClassFactory.registerClass(typeof(net.torrora.bb.platform.asds.asdp.elements.RegisterServiceMessage));
            net.torrora.bb.platform.utility.tle.TLEClassFactory.registerClass(typeof(net.torrora.bb.platform.asds.asdp.elements.ScanMessage));
            net.torrora.bb.platform.utility.tle.TLEClassFactory.registerClass(typeof(net.torrora.bb.platform.asds.asdp.elements.ScanMessageResponse));
            net.torrora.bb.platform.utility.tle.TLEClassFactory.registerClass(typeof(net.torrora.bb.platform.asds.asdp.elements.ServicesListMessage));
            net.torrora.bb.platform.utility.tle.TLEClassFactory.registerClass(typeof(net.torrora.bb.platform.asds.asdp.elements.StatusMessage));
            net.torrora.bb.platform.utility.tle.TLEClassFactory.registerClass(typeof(net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint));

            // Create event handler named after this type
            eventHandler = new net.torrora.bb.platform.utility.eventhandler.EventHandler(GetType().Name + ":Event Handler");
            listeners = new System.Collections.ArrayList();
            this.serverUID = serverUID;
            sddCPMap = new System.Collections.Hashtable();
            sddCPEventHandler = new System.Collections.Hashtable();
            servicesDepot = new System.Collections.Hashtable();

            LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.DiscoveryEvent, "Discovery Initialized");
        }


        /// <summary>
        /// Process-wide registry that holds the single agent under ISDNAgent.GUID.
        /// </summary>
        private static net.torrora.bb.platform.utility.globalobjectregistry.GlobalObjectRegistry ObjectRegistry
        {
            get { return net.torrora.bb.platform.utility.globalobjectregistry.GlobalObjectRegistry.getInstance(); }
        }
 
        private static SDNAgentImpl Agent
        {
            // Casts whatever the registry holds under the GUID. It is null when nothing was
            // stored, or after stop has cleared the entry.
            get { return (SDNAgentImpl)ObjectRegistry.get(ISDNAgent.GUID, 0L); }
            set { ObjectRegistry.put(ISDNAgent.GUID, value); }
        }

        /// <summary>
        /// Creates and starts the agent on the first call; later calls only replace the server UID
        /// of the existing agent. The agent is stored only after run returns. run can block inside
        /// the selectServiceCP retry loop, so a caller may wait here in steps of five seconds.
        /// </summary>
        public static void register(String serverUID)
        {
            SDNAgentImpl sdnAgent = Agent;
            if (sdnAgent != null)
            {
                sdnAgent.setServerUID(serverUID);
            }
            else
            {
                sdnAgent = new SDNAgentImpl(serverUID);
                sdnAgent.run(); // Start thread
                Agent = sdnAgent;
            }
        }

        /// <summary>
        /// Removes a service depot from the repository and makes it
        /// unavailable for clients
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="serviceInstanceName"></param>
        public override void deregisterService(String serviceName, String serviceInstanceName)
        {
        }
        
        /// <summary>
        /// Adds a service depot to the service repository so that it becomes
        /// available for clients
        /// </summary>
        /// <param name="serviceClassName"></param>
        /// <param name="serviceInstanceName"></param>
        /// <param name="properteis"></param>
        public override void registerService(String serviceClassName, String serviceInstanceName, Hashtable properteis)
        {
            // Builds the key prefix. For class Alpha and instance one, a property port is stored
            // as Alpha.one.port. A property already under that key is overwritten, so registering
            // the same service again replaces its values instead of duplicating them.
            String serviceInstanceId = serviceClassName + '.' + serviceInstanceName;
            foreach(String propertyName in properteis.Keys)
            {
                String serviceProperty = serviceInstanceId + '.' + propertyName;
                Object serviceNode = properteis[propertyName];
                servicesDepot[serviceProperty] = serviceNode;
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.DiscoveryEvent, "Registering property " + serviceProperty + " : " + serviceNode);
            }
        }

        /// <summary>
        /// Registers a new event listener on the event source
        /// </summary>
        /// <param name="listener"></param>
        public override void registerListener(ISDNAgentEventListener listener)
        {
            // Null listeners are ignored. Only a WeakReference is kept, so registering does not
            // keep the listener alive. Once the listener is collected, onNotifyListenersEvent
            // drops the entry.
            if (listener != null)
            {
                lock (listeners)
                {
                    listeners.Add(new WeakReference(listener));
                }
            }
        }
        
        /// <summary>
        /// Returns the ServerUID associated with the message originator  
        /// </summary>
        /// <returns></returns>
        public override String getServerUID()
        {
            return serverUID;
        }
        
        // Geter & setter

        public override void setServerUID(String serverUID)
        {
            // Affects envelope filtering, later scan responses and reply stamping. It does not
            // rebuild serviceCP, which keeps the UID it was constructed with.
            this.serverUID = serverUID;
        }

        /// <summary>
        /// Tries to selects an available port for listening incoming connections
        /// from ISDDClients. It builds both direct and broadcast connection point.
        /// 
        /// If no port can be selected the application will not made available
        /// the service depot .
        /// </summary>
        private void selectServiceCP()
        {
            // Retries until a ConnectionPoint is built, sleeping DELAY_TIME_SEC seconds after each
            // failure. There is no retry limit, so the caller blocks until an attempt succeeds.
            while(true)
            {
                // The advertised port is always the first broadcast port, whichever UDP bindings
                // succeed later.
                int servicePort = broadcastPorts[0];
                try
                {
                    IPAddress hostIP = IPAddress.Loopback;
                    SystemEnvironment.Instance.TryGetFirstIPv4Address(out hostIP);

                    // The string form of the address filled in by TryGetFirstIPv4Address becomes
                    // the host advertised to clients.
                    String host = hostIP.ToString();

                    serviceCP = new net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint(host.ToString(), servicePort,
                                                                                           1,
                                                                                           serverUID, null);
                     
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.DiscoveryEvent, "Service port has been selected " + serviceCP);  
                }
                catch(Exception se)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.DiscoveryEvent, "Could not select service port [" + servicePort + "] due to " + se);
                    // Wait before the next attempt. continue skips the break below, which is
                    // reached only after a successful build.
                    Thread.Sleep(DELAY_TIME_SEC * 1000);
                    continue;
                }
                break;
            }
    
        }

        /// <summary>
        /// Selects a UDP port for broadcast clients messages
        /// </summary>
        ///
        private void selectBroadcastServicePort()
        {
            // Binds each port on all local addresses. A SocketException, for example when the port
            // is already taken, is swallowed and leaves that slot null. If neither port binds, no
            // receive thread starts.
            int len = broadcastPorts.Length;
            for(int i=0; i<len; i++)
            {
                try
                {
                    UdpClient udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, broadcastPorts[i]));
                    broadcastSockets[i] = udpClient;
                }
                catch(SocketException)
                {
                }
            }
        }

        /// <summary>
        /// Tries to find out an event handler for the specified address
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        private net.torrora.bb.platform.utility.eventhandler.EventHandler getEventHandlerFor(net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint address)
        {
            // Lookup and creation share one lock, so two threads asking for the same address get
            // the same handler instead of each starting one.
            lock(sddCPEventHandler)
            {
                  // Handlers are keyed by the string form of the connection point, so two
                  // ConnectionPoint objects that print the same share one handler.
                  String key = address.ToString();
                  net.torrora.bb.platform.utility.eventhandler.EventHandler eventHandler = (net.torrora.bb.platform.utility.eventhandler.EventHandler)sddCPEventHandler[key];


                  if (eventHandler == null)
                  {
                       // The new handler is given a RemoveEventHandlerEvent for its own address.
                       // When that event runs, it removes this map entry and interrupts the
                       // handler, and the next request for the address creates a fresh one.
                       net.torrora.bb.platform.utility.eventhandler.IEvent removeEvent = new RemoveEventHandlerEvent(this, address);
                      eventHandler = new net.torrora.bb.platform.utility.eventhandler.EventHandler("EventHandler:" + key, 60000, removeEvent);
                      sddCPEventHandler[key] = eventHandler;
        
                      eventHandler.Start(); // Start thread.
                  }
                  return eventHandler;
            }
        }

        /// <summary>
        /// Reads ASDPEnvelope after ASDPEnvelope from the TLEReader and 
        /// delegates the processing of the envelope to the SDNAgent event handler thread.
        /// </summary>
        /// <param name="tleReader"></param>
        private void processASDPEnvelopesFrom(net.torrora.bb.platform.utility.tle.TLEReader tleReader, IPEndPoint endPoint)
        {
              // Reads tagged items until end tag 0. Each envelope (tag 1) is not processed here
              // but queued on the handler of its source address, so envelopes from one peer are
              // handled in queue order while this reader moves on. Items with any other tag are
              // skipped and reading continues.
              bool eosFound = false;

              while(! eosFound)
              {
                  switch(tleReader.readTag())
                  {
                      case 0: // TLE_EOS
                        eosFound = true;                                         
                        break;
                      case 1: // ADSP Envelope
                         net.torrora.bb.platform.asds.asdp.elements.ASDPEnvelope asdpEnvelope = (net.torrora.bb.platform.asds.asdp.elements.ASDPEnvelope)tleReader.readObject();
                         // endPoint is the UDP sender for broadcast packets and null for envelopes
                         // read from a TCP connection.
                         ProcessReceivedASDPEnvelopeEvent processEvent = new ProcessReceivedASDPEnvelopeEvent(this, asdpEnvelope, endPoint);
                        
                         net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint sourceCP = asdpEnvelope.getSrcAddress();
                        
                         // Get event handler for the source ADSSDN address (discriminate event handler for source direct or broadcast ports)
                         net.torrora.bb.platform.utility.eventhandler.EventHandler sourceEventHandler = getEventHandlerFor(sourceCP);
                         // AddEvent only queues the work. The envelope is processed later, when
                         // the source's handler runs the event.
                         sourceEventHandler.AddEvent(processEvent);
                         break;
                      default:
                         tleReader.skip(); 
                        break;
                  }
              }
        }

        /// <summary>
        /// Notify all clients that an event has occurred
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="parameters"></param>
        private void notifyAllClientsWithEvent(int eventId, Object parameters)
        {
            // Queues one NotifySDDEvent per known client on that client's own handler, so this
            // method does no network I/O itself. sddCPMap stays locked while getEventHandlerFor
            // takes the handler map lock, so here the two locks are always taken in that order.
            lock (sddCPMap)
            {
                foreach (net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint clientCP in sddCPMap.Values)
                {
                    net.torrora.bb.platform.utility.eventhandler.EventHandler sddCPEventHandler = getEventHandlerFor(clientCP);
                    NotifySDDEvent notifySDDEvent = new NotifySDDEvent(this, clientCP, eventId, parameters);
                    sddCPEventHandler.AddEvent(notifySDDEvent);
                }
            }

        }

        /// <summary>
        /// Starts the eventHandler thread
        ///
        /// </summary>
        private void startEventHandlerThread()
        {
            eventHandler.Start(); // Start thread.
        }


        /// <summary>
        /// Starts a thread for broadcast and multicast
        /// </summary>
        private void startBroadcastThread()
        {
            // The service connection point is chosen first because replies and scan responses read
            // serviceCP. This call may block in its retry loop.
            selectServiceCP();
            selectBroadcastServicePort();
            int len = broadcastPorts.Length;
            for(int i = 0; i < len; i++)
            {
                // Slots whose port could not be bound stay null and get no thread.
                if(broadcastSockets[i] != null)
                {
                    // Every receive thread feeds the same shared eventHandler, not a handler per
                    // port.
                    broadcastThreads[i] = new BroadcastServiceInterfaceThread(this, broadcastSockets[i], eventHandler);
                    broadcastThreads[i].start();
                }
            }
        }


        private void run()
        {
            try
            {
                // Broadcast threads start before the shared handler. Any exception from either
                // step is logged rather than thrown, so register still stores the agent even when
                // startup fails part way.
                startBroadcastThread();
                startEventHandlerThread();
            }
            catch (Exception e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MobileSync.DiscoveryEvent);
            }
        }

        private void onNotifySDDEvent(net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint sddCP, int eventId, Object parameters)
        {
            // Wraps the event in a single NotificationMessage with a null first argument. It is
            // sent straight to the client's host and port taken from its connection point, not to
            // an address learned from a datagram. The host must be a literal IP address, since it
            // goes through IPAddress.Parse.
            net.torrora.bb.platform.asds.asdp.elements.NotificationMessage notifyMsg = new net.torrora.bb.platform.asds.asdp.elements.NotificationMessage(null, eventId, parameters);		
            net.torrora.bb.platform.asds.asdp.elements.IMessage[] messages = new net.torrora.bb.platform.asds.asdp.elements.IMessage[] { notifyMsg };
            net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint sourceServicePoint = serviceCP;
            IPEndPoint sddEndPoint = new IPEndPoint(IPAddress.Parse(sddCP.getHost().ToString()), sddCP.getPort());
            onSendIMessagesEvent(messages, sourceServicePoint, sddCP, sddEndPoint);
        }

        
        // Events treatment

        private void onSendIMessagesEvent(net.torrora.bb.platform.asds.asdp.elements.IMessage[] messages, net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint sourceServicePoint, net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint targetServiceCP, IPEndPoint srcEndPoint)
        {
            // The envelope's source is the agent's serviceCP and its destination is
            // targetServiceCP. All messages are added in array order to this one envelope before a
            // single send.
            net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint srcCP = serviceCP;
            // Build envelope
            net.torrora.bb.platform.asds.asdp.elements.ASDPEnvelope asdpEnvelope = new net.torrora.bb.platform.asds.asdp.elements.ASDPEnvelope(srcCP, targetServiceCP);
            foreach(net.torrora.bb.platform.asds.asdp.elements.IMessage message in messages)
            {
                asdpEnvelope.addMessage(message);
            }
            sendASDPEnvelopeEvent(asdpEnvelope, srcEndPoint);
        }

        private void onNotifyListenersEvent(int eventId, Object parameter)
        {
            lock (listeners)
            {
                // Walks the weak references in order, calling each live listener and removing
                // collected ones in place. Removing at i shifts later entries down, so n is
                // reduced and i is stepped back. With [A, dead, B], i=1 removes the dead entry, n
                // becomes 2, i returns to 0 and then advances to 1, which reaches B.
                int n = listeners.Count;
                for (int i = 0; i < n; i++)
                {
                    WeakReference eventListenerRef = (WeakReference)listeners[i];
                    ISDNAgentEventListener eventListener = (ISDNAgentEventListener)eventListenerRef.Target;
                    if (eventListener != null)
                    {
                        eventListener.onSDNAgentEvent(eventId, parameter);
                    }
                    else
                    {
                        listeners.RemoveAt(i); // Remove SDNAgent event listener
                        n--;
                        i--; // Compensate i++  
                    }
                }
            }
        }

        private void onProcessReceivedASDPEnvelopeEvent(net.torrora.bb.platform.asds.asdp.elements.ASDPEnvelope asdpEnvelope, IPEndPoint endPoint)
        {
            // The agent's own point becomes the source of any reply, and the envelope's source
            // becomes the reply's destination.
            net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint targetServiceCP = serviceCP; 
            // Process ADSP envelope
            net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint sourceServicePoint = asdpEnvelope.getSrcAddress();
            LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.DiscoveryEvent, "Broadcast received from " + sourceServicePoint);
            //my server Guid may be null for backward compatibility
            if ((sourceServicePoint.getServerUID() != null) && (serverUID != null) && !serverUID.Equals(sourceServicePoint.getServerUID()))
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.DiscoveryEvent, "Discarded");
                return;
            }
            int numberMessages = asdpEnvelope.getNumberOfMessages();
            // Stays null until a request yields a response, so an envelope with no requests causes
            // no send.
            ArrayList responseVector = null;
            for(int i=0; i < numberMessages; i++)
            {
                net.torrora.bb.platform.asds.asdp.elements.IMessage message = asdpEnvelope.getMessageAt(i);
                // Non-request messages return null and add nothing. Each request adds exactly one
                // response.
                net.torrora.bb.platform.asds.asdp.elements.IMessage response = processIMessage(message);
                if (response != null)
                {
                    // Create message responses vector
                    if (responseVector == null)
                    {
                        responseVector = new ArrayList();
                    }
                    responseVector.Add(response);
                }
            }
            if (responseVector != null)
            {
                // generates an event to send all responses in the same ASDP envelop.
                SendIMessagesEvent sendIMessagesEvent = new SendIMessagesEvent(this, responseVector, targetServiceCP, sourceServicePoint, endPoint);
                // Queued through EventHandler.AddThreadEvent rather than sent inline from this
                // handler. All responses travel in one envelope.
                net.torrora.bb.platform.utility.eventhandler.EventHandler.AddThreadEvent(sendIMessagesEvent);
            }
            LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.DiscoveryEvent, "Processed ADSP Envelope from " + targetServiceCP);
        }


        /// <summary>
        /// Processes all requests messages
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private net.torrora.bb.platform.asds.asdp.elements.IMessage processIMessage(net.torrora.bb.platform.asds.asdp.elements.IMessage message)
        {
            // Only requests produce responses. Scan, list-services and register-service requests
            // go to their handlers. Any other request type gets a StatusMessage with code 2 and
            // the request's transaction id.
            if (!message.getIsRequest())
            {
                return null;
            }

            if (message is net.torrora.bb.platform.asds.asdp.elements.ScanMessage)
            {
                return onScanMessage((net.torrora.bb.platform.asds.asdp.elements.ScanMessage)message);
            } 
            else if (message is net.torrora.bb.platform.asds.asdp.elements.ListServicesMessage)
            {
                return onListServicesMessage((net.torrora.bb.platform.asds.asdp.elements.ListServicesMessage)message);
            } 
            else if (message is net.torrora.bb.platform.asds.asdp.elements.RegisterServiceMessage)
            {
                return onRegisterServiceMessage((net.torrora.bb.platform.asds.asdp.elements.RegisterServiceMessage)message);
            }

            return new net.torrora.bb.platform.asds.asdp.elements.StatusMessage(message.getTransactionId(), 2);
        }


        // Process received broadcast messages

        private net.torrora.bb.platform.asds.asdp.elements.IMessage onScanMessage(net.torrora.bb.platform.asds.asdp.elements.ScanMessage scanMessage)
        {
            // Keep client data for future requests
            net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint sddClientCP = scanMessage.getConnectionPoint();
            // The scanning client is recorded before the response is built, so it receives later
            // notifications even if building the response fails.
            net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint responseCP = serviceCP;
            sddCPMap[sddClientCP.ToString()] = sddClientCP;
            try
            {
                IPAddress hostIP = IPAddress.Loopback;
                // The response advertises the host's current first IPv4 address together with the
                // port, protocol and connection of serviceCP and the current server UID. If
                // anything here throws, the exception is logged and serviceCP itself is returned
                // unchanged.
                SystemEnvironment.Instance.TryGetFirstIPv4Address(out hostIP);

                String host = hostIP.ToString();
                int servicePort = serviceCP.getPort();
                int protocol = serviceCP.getProtocol();
                Object connection = serviceCP.getConnection();

                LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.DiscoveryEvent, "Returning " + host + ":" + servicePort);
                responseCP = new net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint(host, servicePort, protocol, serverUID, connection);
                
            }
            catch(Exception e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MobileSync.DiscoveryEvent);
            }

            return new net.torrora.bb.platform.asds.asdp.elements.ScanMessageResponse(scanMessage.getTransactionId(), responseCP);
        }

        private net.torrora.bb.platform.asds.asdp.elements.IMessage onListServicesMessage(net.torrora.bb.platform.asds.asdp.elements.ListServicesMessage listServicesMessage)
        {
            // Selects depot entries whose key matches the match.regexp property, using the mode
            // named by match.method. find (the default when the property is absent) accepts a
            // match anywhere. lookat requires the match to start at index 0, and match requires it
            // to span the whole key. For key Alpha.one.port and pattern one, find succeeds while
            // lookat and match fail.
            Hashtable serviceList = new Hashtable();
            String match = (String)listServicesMessage.getProperty("match.regexp");
            String matchMethod = (String)listServicesMessage.getProperty("match.method");
            // The pattern is compiled once per request and reused for every key.
            Regex regMatch = new Regex(match);
            foreach(object key in servicesDepot.Keys)
            {
                String service = (String)key;
                if (matchMethod == null)
                {
                    matchMethod = "find";
                }
                bool matchService = false;
                // The mode name is compared in lower case, so Find and FIND also work. An
                // unrecognised name leaves matchService false and selects nothing.
                if ("find".Equals(matchMethod.ToLower()))
                {
                    Match mm = regMatch.Match(service);
                    matchService = mm.Success;
                }
                else if ("match".Equals(matchMethod.ToLower()))
                {
                    Match mm = regMatch.Match(service);
                    matchService = mm.Success && mm.Index == 0 && mm.Length == service.Length;
                }
                else if ("lookat".Equals(matchMethod.ToLower()))
                {
                    Match mm = regMatch.Match(service);
                    matchService = mm.Success && mm.Index == 0;
                }
                if (matchService)
                {
                    // The result keeps the flattened key and the stored value. When nothing
                    // matches, an empty table is returned.
                    serviceList[service] = servicesDepot[service];
                }
            }
            return new net.torrora.bb.platform.asds.asdp.elements.ServicesListMessage(listServicesMessage.getTransactionId(), serviceList);
        }

        private net.torrora.bb.platform.asds.asdp.elements.IMessage onRegisterServiceMessage(net.torrora.bb.platform.asds.asdp.elements.RegisterServiceMessage message)
        {
            // Stores the properties exactly as a local registerService call would. It then queues
            // a notification with event id 1 and the class name to every client known from scans,
            // and answers with a StatusMessage carrying code 1.
            String serviceClassName = message.getServiceClassName();
            String serviceInstanceName = message.getServiceInstanceName();
            Hashtable serviceProperties = message.getServiceProperties();
            registerService(serviceClassName, serviceInstanceName, serviceProperties);
		    //Notify clients with event
            notifyAllClientsWithEvent(1, serviceClassName);
            return new net.torrora.bb.platform.asds.asdp.elements.StatusMessage(message.getTransactionId(), 1);
        }


        /// <summary>
        /// Writes the specified asdpEnvelope on the specified endPoint.
        /// </summary>
        /// <param name="asdpEnvelope">An asdp envelope.</param>
        /// <param name="endPoint">Endpoint to write envelope on</param>
        internal virtual void sendASDPEnvelopeEvent(net.torrora.bb.platform.asds.asdp.elements.ASDPEnvelope asdpEnvelope, IPEndPoint endPoint)
        {
            // This local serviceCP is the envelope's destination and hides the field of the same
            // name. Without a destination, nothing is sent and the case is only logged.
            net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint serviceCP = asdpEnvelope.getDstAddress();
            if (serviceCP != null)
            {
                TcpClient connection = null;
                NetworkStream sddConnection = null;

                try
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.DiscoveryEvent, "UDP IP: " + endPoint.Address + " Envelop IP: " + serviceCP.getHost());
                    // The reply goes to the sender's IP address but to the port named in the
                    // destination connection point. The port is assigned on the passed IPEndPoint
                    // object itself.
                    endPoint.Port = serviceCP.getPort();
                    // Looks for a local address whose first three bytes equal the target's, and
                    // binds the outgoing TcpClient to it with port 0 so the system picks the local
                    // port. With several interfaces, this makes the connection leave from the one
                    // that shares the target's leading three octets. If none matches, an unbound
                    // TcpClient lets the system choose.
                    IPAddress[] addresslist = Dns.GetHostAddresses(string.Empty);
                    foreach (IPAddress currentip in addresslist)
                    {
                        byte[] current = currentip.GetAddressBytes();
                        byte[] src = endPoint.Address.GetAddressBytes();

                        // Ensure that the source address is on the same subnet.
                        if (current[0] == src[0] && current[1] == src[1] && current[2] == src[2])
                        {
                            IPEndPoint ep = new IPEndPoint(currentip, 0);
                            connection = new TcpClient(ep);
                            break;
                        }
                    }
                    if (null == connection)
                    {
                        connection = new TcpClient();
                    }

                    // Connect and the write below run on the calling handler and hold it until the
                    // peer accepts or the attempt fails.
                    connection.Connect(endPoint);
                    sddConnection = connection.GetStream();

                    BinaryWriter binaryStreamWriter = net.torrora.bb.platform.utility.io.IO.toDataOutputStream(sddConnection);
                    net.torrora.bb.platform.utility.tle.TLEWriter tleWriter = new net.torrora.bb.platform.utility.tle.TLEWriter(binaryStreamWriter);
                    // Writes the envelope under tag 1 followed by end tag 0, the same framing
                    // processASDPEnvelopesFrom reads from TCP connections.
                    tleWriter.writeObject(1, asdpEnvelope);

                    tleWriter.writeTag(0);
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.DiscoveryEvent, "Sent ASDP Envelope to " + serviceCP);
                }
                catch (SocketException se)
                {
                    // A SocketException is only logged. Other failures also queue a
                    // RemoveEventHandlerEvent, so the destination's per-peer handler is dropped
                    // and created again on next use.
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.DiscoveryError, "Couldn't send ASDPEnvelope to error: " + se.ErrorCode);
                    LogManager.FENRETOLogger.WriteExceptionToLog(se, LogConstants.MobileSync.DiscoveryError);
                }
                catch (Exception e)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.DiscoveryError, "Couldn't send ASDPEnvelope to " + serviceCP);
                    LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MobileSync.DiscoveryError);
                    
                    net.torrora.bb.platform.utility.eventhandler.IEvent removeEvent = new RemoveEventHandlerEvent(this, serviceCP);
                    net.torrora.bb.platform.utility.eventhandler.EventHandler.AddThreadEvent(removeEvent);
                }
                finally
                {
                    try
                    {
                        // The stream and then the client are closed on every path. A failure while
                        // closing is logged and not rethrown.
                        if (sddConnection != null)
                        {
                            sddConnection.Close();
                        }
                        if (connection != null)
                        {
                            connection.Close();
                        }
                    }
                    catch (IOException ioe)
                    {
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.DiscoveryEvent, "Couldn't close socket " + connection + " due to   " + ioe);
                        LogManager.FENRETOLogger.WriteExceptionToLog(ioe, LogConstants.MobileSync.DiscoveryEvent);
                    }
                }
            }
            else
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.DiscoveryEvent, "Couldn't send ASDPEnvelope due to  targetCP is set to " + serviceCP);
            }
        }

        private void onProcessSDDAgentConnectionEvent(TcpClient connection)
        {
            try
            {
                // Reads envelopes from an accepted TCP connection and queues them like broadcast
                // ones, but with a null end point, since there is no UDP sender address. The
                // calling event closes the connection afterwards.
                BinaryReader stream = net.torrora.bb.platform.utility.io.IO.toDataInputStream(connection.GetStream());
                // Read envelopes and process it
                processASDPEnvelopesFrom(new net.torrora.bb.platform.utility.tle.TLEReader(stream), null);
            }
            catch (Exception e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MobileSync.DiscoveryEvent);
            }
        }

        private void onRemoveEventHandlerEvent(net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint serviceCP)
        {
             lock (sddCPEventHandler)
             {
                // Runs under the same lock as getEventHandlerFor, so removal and creation for one
                // key do not interleave. Removing a key with no entry does nothing beyond the
                // lookup.
                net.torrora.bb.platform.utility.eventhandler.EventHandler eventHandler = (net.torrora.bb.platform.utility.eventhandler.EventHandler)sddCPEventHandler[serviceCP.ToString()];
                sddCPEventHandler.Remove(serviceCP.ToString());
                if (eventHandler != null)
                {
                        eventHandler.Interrupt();
                }
             }
        }

        private void onProcessSDNAgentBroadcastEvent(byte[] asdpPacket, IPEndPoint endPoint)
        {
            try
            {
                // Wraps the whole datagram in a memory stream and decodes it as tagged items. A
                // decoding exception is logged and ends processing of this packet, while envelopes
                // already queued from it stay queued.
                int length = asdpPacket.Length;
                MemoryStream asdpPacketStream = new MemoryStream(asdpPacket, 0, length);
                BinaryReader binaryStreamReader = new BinaryReader(asdpPacketStream);
                net.torrora.bb.platform.utility.tle.TLEReader tleReader = new net.torrora.bb.platform.utility.tle.TLEReader(binaryStreamReader);

                // Read envelopes and process it
                processASDPEnvelopesFrom(tleReader, endPoint);
            }
            catch (Exception e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MobileSync.DiscoveryEvent);
            }

        }

        // Events definition

        /// <summary>
        /// Notify listeners that a new SDNEvent has been produced
        /// </summary>
        private class NotifyListenersEvent : net.torrora.bb.platform.utility.eventhandler.Event
        {
            /// <summary>
            /// Event id and payload passed unchanged to every live listener when the event runs.
            /// </summary>
            private int eventId;
            private Object parameter;

            private SDNAgentImpl sdnAgentImpl;

            public NotifyListenersEvent(SDNAgentImpl sdnAgentImpl, int eventId, Object parameter)
            {
                this.sdnAgentImpl = sdnAgentImpl;
                this.eventId = eventId;
                this.parameter = parameter;
            }

            public override void OnExecute()
            {
                // Runs on whichever handler the event was added to and delegates to the agent,
                // which locks the listener list.
                sdnAgentImpl.onNotifyListenersEvent(eventId, parameter);
            }
        }

        /// <summary>
        /// Notify a sdd client that a new SDNEvent has been produced
        /// </summary>
        private class NotifySDDEvent : net.torrora.bb.platform.utility.eventhandler.Event
        {

            /// <summary>
            /// Target client and payload fixed when the notification is queued, so later changes to
            /// sddCPMap do not affect it.
            /// </summary>
            private readonly int _eventId;
            private readonly object _parameter;
            private readonly net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint _sddCP;
            private readonly SDNAgentImpl _sdnAgentImpl;

            public NotifySDDEvent(SDNAgentImpl sdnAgentImpl, net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint sddCP, int eventId, Object parameter)
            {
                _sdnAgentImpl = sdnAgentImpl;
                _sddCP = sddCP;
                _eventId = eventId;
                _parameter = parameter;
            }

            public override void OnExecute()
            {
                // Performs the TCP send to the client from that client's own handler.
                _sdnAgentImpl.onNotifySDDEvent(_sddCP, _eventId, _parameter);
            }
        }

        /// <summary>
        /// Process the received ASDP Envelope
        /// </summary>
        private class ProcessReceivedASDPEnvelopeEvent : net.torrora.bb.platform.utility.eventhandler.Event
        {

            /// <summary>
            /// The decoded envelope and its UDP sender (null for TCP input), held until the
            /// per-source handler runs the event.
            /// </summary>
            private net.torrora.bb.platform.asds.asdp.elements.ASDPEnvelope asdpEnvelope;

            private SDNAgentImpl sdnAgentImpl;

            private IPEndPoint endPoint;

            public ProcessReceivedASDPEnvelopeEvent(SDNAgentImpl sdnAgentImpl, net.torrora.bb.platform.asds.asdp.elements.ASDPEnvelope asdpEnvelope, IPEndPoint srcEndPoint)
            {
                this.sdnAgentImpl = sdnAgentImpl;
                this.asdpEnvelope = asdpEnvelope;
                endPoint = srcEndPoint;
            }

            public override void OnExecute()
            {
                sdnAgentImpl.onProcessReceivedASDPEnvelopeEvent(asdpEnvelope, endPoint);
            }
        }

        /// <summary>
        /// Process received broarcast data
        /// </summary>
        private class ProcessSDNAgentBroadcastEvent : net.torrora.bb.platform.utility.eventhandler.Event
        {
            /// <summary>
            /// Raw datagram bytes from UdpClient.Receive, decoded only when the event runs on the
            /// shared handler.
            /// </summary>
            private byte[] packet;

            private SDNAgentImpl sdnAgentImpl;

            private IPEndPoint endPoint;

            public ProcessSDNAgentBroadcastEvent(SDNAgentImpl sdnAgentImpl, byte[] packet, IPEndPoint srcEndPoint)
            {
                this.sdnAgentImpl = sdnAgentImpl;
                this.packet = packet;
                endPoint = srcEndPoint;
            }

            public override void OnExecute()
            {
                // Exceptions are discarded here, so a bad packet does not end the handler's
                // processing of later events.
                try
                {
                    sdnAgentImpl.onProcessSDNAgentBroadcastEvent(packet, endPoint);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Process received connection data
        /// </summary>
        private class ProcessSDNAgentConnectionEvent : net.torrora.bb.platform.utility.eventhandler.Event
        {
            /// <summary>
            /// Accepted TCP connection. This event closes it in finally whether processing succeeds
            /// or fails.
            /// </summary>
            private TcpClient connection;

            private SDNAgentImpl sdnAgentImpl;

            public ProcessSDNAgentConnectionEvent(SDNAgentImpl sdnAgentImpl, TcpClient connection)
            {
                this.connection = connection;
                this.sdnAgentImpl = sdnAgentImpl;
            }

            public override void OnExecute()
            {
                try
                {
                    sdnAgentImpl.onProcessSDDAgentConnectionEvent(connection);
                }
                catch
                {
                }
                finally
                {
                    try
                    {
                        connection.Close();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Remove the serviceCP event handler from the map
        /// </summary>
        private class RemoveEventHandlerEvent : net.torrora.bb.platform.utility.eventhandler.Event
        {

            /// <summary>
            /// Address whose per-peer handler is removed when this event runs.
            /// </summary>
            private net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint address;

            private SDNAgentImpl sdnAgentImpl;

            public RemoveEventHandlerEvent(SDNAgentImpl sdnAgentImpl, net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint address)
            {
                this.address = address;
                this.sdnAgentImpl = sdnAgentImpl;
            }

            public override void OnExecute()
            {
                try
                {
                    sdnAgentImpl.onRemoveEventHandlerEvent(address);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Send Response back to the client
        /// </summary>
        private class SendIMessagesEvent : net.torrora.bb.platform.utility.eventhandler.Event
        {
            /// <summary>
            /// sourceServiceCP is the agent's own point and targetServiceCP is the peer to answer.
            /// endPoint supplies the IP address the reply connects to.
            /// </summary>
            private net.torrora.bb.platform.asds.asdp.elements.IMessage[] messages;

            private SDNAgentImpl sdnAgentImpl;

            private net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint sourceServiceCP;
            
            private net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint targetServiceCP;

            private IPEndPoint endPoint;



            public SendIMessagesEvent(SDNAgentImpl sdnAgentImpl, ArrayList vector, net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint sourceServicePoint, net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint targetServiceCP, IPEndPoint srcEndPoint)
            {
                // Copies the response list into an array in list order so it can be passed on as
                // IMessage[].
                net.torrora.bb.platform.asds.asdp.elements.IMessage[] arrayMessages = new net.torrora.bb.platform.asds.asdp.elements.IMessage[vector.Count];
                int i = 0;
                foreach(net.torrora.bb.platform.asds.asdp.elements.IMessage m in vector)
                {
                    arrayMessages[i++] = m;
                }
                init(sdnAgentImpl, arrayMessages, sourceServicePoint, targetServiceCP, srcEndPoint);
            }

            /// <summary>
            /// Initializes common parameters
            /// </summary>
            /// <param name="sdnAgentImpl"></param>
            /// <param name="messages"></param>
            /// <param name="sourceServicePoint"></param>
            /// <param name="targetServiceCP"></param>
            private void init(SDNAgentImpl sdnAgentImpl, net.torrora.bb.platform.asds.asdp.elements.IMessage[] messages, net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint sourceServicePoint, net.torrora.bb.platform.asds.asdp.elements.ConnectionPoint targetServiceCP, IPEndPoint srcEndPoint)
            {
                this.sdnAgentImpl = sdnAgentImpl;
                this.messages = messages;
                this.sourceServiceCP = sourceServicePoint;
                this.targetServiceCP = targetServiceCP;
                // Sets the agent's current server UID on the target connection point object
                // itself, so the reply envelope's destination address carries this agent's UID.
                this.targetServiceCP.setServerUID(sdnAgentImpl.getServerUID());
                endPoint = srcEndPoint;
            }


            public override void OnExecute()
            {
                sdnAgentImpl.onSendIMessagesEvent(messages, sourceServiceCP, targetServiceCP, endPoint);
            }
        }
        

        // Nested types
        internal class BroadcastServiceInterfaceThread
        {
            /// <summary>
            /// _done and interrupted both end the receive loop, and start resets both to false.
            /// </summary>
            private bool _done;
            private net.torrora.bb.platform.utility.eventhandler.EventHandler eventHandler;
            private bool interrupted;
            private Thread thread;
            private UdpClient udpClient;
            /// <summary>
            /// Receive fills this with the sender's address, and the value is handed to each queued
            /// event.
            /// </summary>
            private IPEndPoint remoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
            private readonly SDNAgentImpl _enclosing;

            public BroadcastServiceInterfaceThread(SDNAgentImpl _enclosing, UdpClient udpClient, net.torrora.bb.platform.utility.eventhandler.EventHandler eventHandler)
            {
                this._enclosing = _enclosing;
                this.eventHandler = eventHandler;
                this.udpClient = udpClient;
            }

            public void interrupt()
            {
                // The flag is set before the socket is closed. The blocked Receive then throws,
                // the exception is caught, and the next loop test sees the flag and exits.
                // Thread.Interrupt is raised on the thread as well.
                interrupted = true;

                try
                {
                    udpClient.Close();
                }
                catch (Exception e)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MobileSync.DiscoveryEvent);
                }
                
                thread.Interrupt();
            }

            public bool isInterrupted()
            {
                // A non-short-circuit OR of two plain bool flags; either one stops the loop.
                return (_done | interrupted);
            }

            public void start()
            {
                // The flags are reset before Start so the new thread's first loop test sees a
                // running state.
                thread = new Thread(new ThreadStart(run));
                interrupted = false;
                _done = false;
                thread.Start();
            }

            public void run()
            {
                // Each datagram is queued on the shared handler and the loop goes straight back to
                // Receive. Receive errors are logged and the loop continues until a flag is set.
                while (!isInterrupted())
                {
                    try
                    {
                        byte[] asdpPacket = udpClient.Receive(ref remoteIpEndPoint);// blocking
                        // The sender address filled in by this Receive travels with the packet, so
                        // replies can be sent back to that IP.
                        eventHandler.AddEvent(new ProcessSDNAgentBroadcastEvent(_enclosing, asdpPacket, remoteIpEndPoint));
                    }
                    catch (SocketException e)
                    {
                        LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MobileSync.DiscoveryEvent);
                    }
                    catch (Exception e)
                    {
                        LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MobileSync.DiscoveryEvent);
                    }
                }
            }
        }


        /// <summary>
        /// Stops common threads
        ///
        /// </summary>
        public static void stop()
        {
            // Interrupts each started receive thread, then the shared handler, and finally clears
            // the registry entry so a later register builds a new agent.
            SDNAgentImpl sdnAgent = Agent;
            if (sdnAgent != null)
            {
                int size = broadcastPorts.Length;
                for (int i = 0; i < size; i++)
                {
                    // Slots for ports that never bound have no thread and are skipped.
                    if (sdnAgent.broadcastThreads[i] != null)
                    {
                        sdnAgent.broadcastThreads[i].interrupt();
                    }
                }
                sdnAgent.eventHandler.Interrupt();

                // We're cleaning up.
                Agent = null;
            }
        }
    }
}

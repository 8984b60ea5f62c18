using System;
using System.Collections.Specialized;
using System.Xml;

namespace CalneVio.Services.Device.HttpControlChannel
{
    /// <summary>
    /// Static helpers that read the device's XML replies; every lookup takes only the first
    /// matching element, so later duplicates are ignored.
    /// </summary>
    public class WebResultParser
    {

        /// <summary>
        /// Extract the Error identifier and the Description from the XML answer.
        /// </summary>
        /// <param name="myxmldoc">XML File containing the answer.</param>
        /// <returns>Error ID and Description</returns>
        public static String ExtractXmlError(XmlDocument myxmldoc)
        {
            string errorId;
            string errorDescription;

            XmlNodeList errorIdList = myxmldoc.GetElementsByTagName("ErrorIdentifier");
            XmlNodeList errorDescriptionList = myxmldoc.GetElementsByTagName("ErrorDescription");

            if (errorIdList.Count > 0)
            {
                errorId = errorIdList[0].InnerText;
            }
            else
            {
                errorId = "Unknown";
            }

            if (errorDescriptionList.Count > 0)
            {
                errorDescription = errorDescriptionList[0].InnerText;
            }
            else
            {
                errorDescription = "Unknown";
            }

            // Always returns text, even when both elements are absent, e.g. "- Error ID:
            // Unknown\n- Description: Unknown".
            return "- Error ID: " + errorId + "\n- Description: " + errorDescription;
        }

        /// <summary>
        /// Extract the Error identifier and the Description from the XML answer.
        /// </summary>
        /// <param name="myxmldoc">XML File containing the answer.</param>
        /// <returns>Error ID and Description</returns>
        public static Tuple<string, string> ExtractXmlErrorToTuple(XmlDocument myxmldoc)
        {
            string errorId;
            string errorDescription;

            XmlNodeList errorIdList = myxmldoc.GetElementsByTagName("ErrorIdentifier");
            XmlNodeList errorDescriptionList = myxmldoc.GetElementsByTagName("ErrorDescription");

            if (errorIdList.Count > 0)
            {
                errorId = errorIdList[0].InnerText;
            }
            else
            {
                // Returns null rather than a partial pair, so callers must null-check before
                // reading Item1 or Item2.
                return null;
            }

            if (errorDescriptionList.Count > 0)
            {
                errorDescription = errorDescriptionList[0].InnerText;
            }
            else
            {
                return null;
            }

            return new Tuple<string, string>(errorId, errorDescription);
        }

        /// <summary>
        /// Extract the Error identifier from the XML answer.
        /// </summary>
        /// <param name="myxmldoc">XML File containing the answer.</param>
        /// <returns>Error ID</returns>
        public static int ExtractXmlErrorId(XmlDocument myxmldoc)
        {
            // Zero doubles as the "no ErrorIdentifier element" result, so a reply whose identifier
            // is literally 0 cannot be told apart from one without it.
            int errorId = 0;

            XmlNodeList errorIdList = myxmldoc.GetElementsByTagName("ErrorIdentifier");

            if (errorIdList.Count > 0)
            {
                var stringId = errorIdList[0].InnerText;
                // Not inside a try, so a non-numeric or out-of-range identifier throws
                // FormatException or OverflowException to the caller.
                errorId = Convert.ToInt32(stringId);
            }

            return errorId;
        }

        /// <summary>
        /// Retrieve the content of the node with a specific tag
        /// </summary>
        /// <param name="myxmldoc">XML File.</param>
        /// <param name="tagName">Tag to check.</param>
        /// <param name="errorMessage">describes the error in case something goes wrong. Warning the buffer must be initialized</param>
        /// <returns>value of the node</returns>
        public static string GetNodeString(XmlDocument myxmldoc, string tagName, ref string errorMessage)
        {
            bool error = false;
            // Stays null on failure, so null is the value result and errorMessage only explains
            // it.
            string nodeValue = null;

            try
            {
                XmlNodeList myXmlList = myxmldoc.GetElementsByTagName(tagName);

                if (myXmlList.Count > 0)
                {
                    nodeValue = myXmlList[0].InnerText;
                }
                else
                {
                    error = true;
                }
            }
            catch (Exception)
            {
                error = true;
            }

            if (error)
            {
                // errorMessage is written only on failure and left as it was on success, so the
                // caller must reset it between calls.
                errorMessage = "Utilities::getAttributeString - Impossible to retrieve the content of the tag :" + tagName;
            }

            return nodeValue;
        }

        /// <summary>
        /// Retrieve the content of the node
        /// </summary>
        /// <param name="myxmlNode">XML Node.</param>
        /// <param name="errorMessage">describes the error in case something goes wrong. Warning the buffer must be initialized</param>
        /// <returns>value of the node</returns>
        public static string GetNodeString(XmlNode myxmlNode, ref string errorMessage)
        {
            bool error = false;
            string nodeValue = null;

            try
            {
                // A null node throws here and is reported through errorMessage instead of
                // escaping.
                nodeValue = myxmlNode.InnerText;
            }
            catch (Exception)
            {
                error = true;
            }


            if (error)
            {
                errorMessage = "Utilities::GetNodeString- Impossible to retrieve the content";
            }

            return nodeValue;
        }

        /// <summary>
        /// Retrieve the content for X path
        /// </summary>
        /// <param name="myxmldoc">XML Node.</param>
        /// <param name="path">XML path.</param>
        /// <param name="errorMessage">describes the error in case something goes wrong. Warning the buffer must be initialized</param>
        /// <returns>value of the node</returns>
        public static string GetXPathNodeString(XmlNode myxmldoc, string path, ref string errorMessage)
        {
            bool error = false;
            string nodeValue = null;

            try
            {
                // SelectNodes treats the path as XPath relative to this node; a malformed
                // expression throws and is caught below, giving null.
                XmlNodeList myXmlList = myxmldoc.SelectNodes(path);

                // SelectNodes can return null, so both the null check and the count are needed
                // before indexing.
                if ((myXmlList != null) && (myXmlList.Count > 0))
                {
                    nodeValue = myXmlList[0].InnerText;
                }
                else
                {
                    error = true;
                }
            }
            catch (Exception)
            {
                error = true;
            }

            if (error)
            {
                errorMessage = "Utilities::getAttributeString - Impossible to retrieve the content of the tag :" + path;
            }

            return nodeValue;
        }


        /// <summary>
        /// Retrieve the content of an attribute
        /// </summary>
        /// <param name="myxmlnode">XML Element.</param>
        /// <param name="attribute">Id of the attribute.</param>
        /// <returns>value of the attribute</returns>
        public static string GetAttributeStringFromElement(XmlNode myxmlnode, string attribute)
        {
            // Unlike the other getters there is no error message: a missing node, a missing
            // attribute and an exception all yield null.
            string attributeValue = null;

            try
            {
                if (myxmlnode != null)
                {
                    XmlAttributeCollection myAttributeList = myxmlnode.Attributes;

                    // Attributes is null for node types that cannot carry attributes; that case
                    // raises NullReferenceException, which the empty catch turns into null.
                    if (myAttributeList.Count != 0)
                    {
                        // The indexer returns null for an absent name instead of throwing, hence
                        // the null check.
                        XmlAttribute myXMLNode = myAttributeList[attribute];

                        if (myXMLNode != null)
                        {
                            attributeValue = myXMLNode.Value;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return attributeValue;
        }

        /// <summary>
        /// Retrieve the content of an attribute
        /// </summary>
        /// <param name="myxmldoc">XML File.</param>
        /// <param name="tagName">Tag to check.</param>
        /// <param name="attribute">Id of the attribute.</param>
        /// <param name="errorMessage">describes the error in case something goes wrong. Warning the buffer must be initialized</param>
        /// <returns>value of the attribute</returns>
        public static string GetAttributeString(XmlDocument myxmldoc, string tagName, string attribute, ref string errorMessage)
        {
            bool error = false;
            string attributeValue = null;

            try
            {
                XmlNodeList myXmlList = myxmldoc.GetElementsByTagName(tagName);

                if (myXmlList.Count > 0)
                {
                    XmlAttributeCollection myAttributeList = myXmlList[0].Attributes;

                    // Only the first element with this tag is examined, even if a later one
                    // carries the attribute.
                    if (myAttributeList.Count != 0)
                    {
                        XmlAttribute myXMLNode = myAttributeList[attribute];

                        if (myXMLNode != null)
                        {
                            attributeValue = myXMLNode.Value;
                        }
                        else
                        {
                            error = true;
                        }
                    }
                    else
                    {
                        error = true;
                    }
                }
                else
                {
                    error = true;
                }
            }
            catch (Exception)
            {
                error = true;
            }


            // Every failure path, including a thrown exception, ends in the same message naming
            // both the attribute and the tag.
            if (error)
            {
                errorMessage = 
                    "Utilities::getAttributeString - Impossible to retrieve the attribute: " + 
                    attribute + 
                    " from the tag :" +
                    tagName;
            }

            return attributeValue;
        }

        /// <summary>
        /// Retrieve the result of the migration by parsing the XML response
        /// </summary>
        /// <param name="myxmldoc">XML File.</param>
        /// <returns>NameValueCollection with { Database Id, result(true/false) }</returns>
        public static NameValueCollection GetDataMigrationResult(XmlDocument myxmldoc)
        {
            // An empty collection means either no Database elements or a parse failure; the two
            // cannot be distinguished.
            NameValueCollection myCollection = new NameValueCollection();
            string dbValue = null;
            string statusValue = null;

            try
            {
                XmlNodeList myxmllist = myxmldoc.GetElementsByTagName("Database");

                if (myxmllist.Count > 0)
                {
                    for (int i = 0; i < myxmllist.Count; i++)
                    {
                        // Reset on every pass so values from the previous element cannot leak into
                        // one that lacks id or status.
                        dbValue = null;
                        statusValue = null;

                        XmlAttributeCollection myAttributeList = myxmllist[i].Attributes;

                        if (myAttributeList.Count != 0)
                        {
                            XmlAttribute myXMLNode = myAttributeList["id"];

                            if (myXMLNode != null)
                            {
                                dbValue = myXMLNode.Value;
                            }

                            XmlAttribute myXMLNode2 = myAttributeList["status"];

                            if (myXMLNode2 != null)
                            {
                                statusValue = myXMLNode2.Value;
                            }

                            // Elements missing either attribute are skipped silently rather than
                            // added with a null.
                            if ((dbValue != null) && (statusValue != null))
                            {
                                // Add appends rather than overwrites, so a repeated id is kept
                                // under one key with its statuses comma-joined, e.g. "true,false".
                                myCollection.Add(dbValue, statusValue);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return myCollection;
        }
    }
}

/*
 * Reads values out of XML response documents: the first matching element's text, an XPath match,
 * or an attribute. Lookups take only the first match in document order. Most lookups report
 * failure by returning null and writing a message into the ref errorMessage. On success they leave
 * errorMessage untouched, so a caller that reuses one variable should clear it first.
 * extractXmlError and extractXmlErrorID instead turn the response's error identifier and
 * description tags into display text or an int.
 */
using System.Xml;

namespace CalneVio.Services.QNXDevice.HttpControlChannel
{
    public static class WebResultParser
    {
        /// <summary>
        /// Builds a two-line message; for example, with ErrorIdentifier 5 and no description tag,
        /// it returns "- Error ID: 5\n- Description: Unknown".
        /// </summary>
        public static string extractXmlError(XmlDocument myxmldoc)
        {
            string message;
            string errId;
            string ErrorDesc;
            //Extract error ID
            XmlNodeList xmlerrorID = myxmldoc.GetElementsByTagName(ConstantData.strTagErrorId);
            XmlNodeList xmlerrorDesc = myxmldoc.GetElementsByTagName(ConstantData.strTagErrorDescript);
            if (xmlerrorID.Count > 0)
            {
                errId = xmlerrorID[0].InnerText;
            }
            else
            {
                errId = ConstantData.strTagUnknown;
            }

            if (xmlerrorDesc.Count > 0)
            {
                ErrorDesc = xmlerrorDesc[0].InnerText;
            }
            else
            {
                ErrorDesc = ConstantData.strTagUnknown;
            }
            message = "- Error ID: " + errId + "\n- Description: " + ErrorDesc;
            return message;
        }

        public static int extractXmlErrorID(XmlDocument myxmldoc)
        {
            int returnErrorId = 0;
            string errId;
            XmlNodeList xmlerrorID = myxmldoc.GetElementsByTagName(ConstantData.strTagErrorId);
            if (xmlerrorID.Count > 0)
            {
                errId = xmlerrorID[0].InnerText;
                // Convert.ToInt32 throws FormatException on empty or non-numeric text and
                // OverflowException outside the int range; neither is caught here.
                returnErrorId = System.Convert.ToInt32(errId);
            }
            return returnErrorId;
        }

        /// <summary>
        /// An element that exists but is empty yields an empty string, not an error; only a missing
        /// tag or an exception gives null plus a message.
        /// </summary>
        public static string getNodeString(XmlDocument myxmldoc, string tagName, ref string errorMessage)
        {
            bool errorFlag = false;
            string strValue = null;
            try
            {
                XmlNodeList xnl = myxmldoc.GetElementsByTagName(tagName);
                if ((xnl != null) && (xnl.Count > 0))
                {
                    strValue = xnl[0].InnerText;
                }
                else
                {
                    errorFlag = true;
                }
            }
            catch (System.Exception)
            {
                errorFlag = true;
            }
            if (errorFlag)
            {
                errorMessage = "Utilities::getAttributeString - Impossible to retrieve the content of the tag :" + tagName;
            }
            return strValue;
        }

        // retrieve equivalent of a XPath query e.g. /Abc[@def='ghi']/Jkl[@mno='pqr']
                public static string getXPathNodeString(XmlNode myxmldoc, string path, ref string errorMessage)
        {
            bool errorFlag = false;
            string strValue = null;
            try
            {
                XmlNodeList xnl = myxmldoc.SelectNodes(path);
                if ((xnl != null) && (xnl.Count > 0))
                {
                    strValue = xnl[0].InnerText;
                }
                else
                {
                    errorFlag = true;
                }
            }
            catch (System.Exception)
            {
                errorFlag = true;
            }
            if (errorFlag)
            {
                errorMessage = "Utilities::getAttributeString - Impossible to retrieve the content of the tag :" + path;
            }
            return strValue;
        }

        /// <summary>
        /// Returns null for a null node, for a node with no attributes, or for a missing attribute,
        /// and writes no error message. Attributes is null for non-element nodes, so the Count
        /// check throws there and the catch returns null.
        /// </summary>
        public static string getAttributeStringFromElement(XmlNode myxmlnode, string attribute)
        {

            // local variables
            string attributeValue = null;

            try
            {

                // check validity of myxmlnode
                if (myxmlnode != null)
                {

                    // get the collection of attributes
                    XmlAttributeCollection xac = myxmlnode.Attributes;

                    // see if valid
                    if (xac.Count != 0)
                    {

                        // retrieve the specified attribute
                        XmlAttribute xa = xac[attribute];

                        // check validity
                        if (xa != null)
                        {

                            // set value
                            attributeValue = xa.Value;
                        }
                    }
                }
            }
            catch (System.Exception)
            {

                // reset value
                attributeValue = null;
            }

            // return value
            return attributeValue;
        }

        /// <summary>
        /// Three cases set the error flag: no element with the tag, an element with no attributes,
        /// or no attribute of that exact name on the first element.
        /// </summary>
        public static string getAttributeString(XmlDocument myxmldoc, string tagName, string attribute, ref string errorMessage)
        {
            bool errorFlag = false;
            string strValue = null;
            try
            {
                XmlNodeList xnl = myxmldoc.GetElementsByTagName(tagName);
                if ((xnl != null) && (xnl.Count > 0))
                {
                    XmlAttributeCollection xac = xnl[0].Attributes;
                    if (xac.Count != 0)
                    {
                        XmlAttribute xa = xac[attribute];
                        if (xa != null)
                        {
                            strValue = xa.Value;
                        }
                        else
                        {
                            errorFlag = true;
                        }
                    }
                    else
                    {
                        errorFlag = true;
                    }
                }
                else
                {
                    errorFlag = true;
                }
            }
            catch (System.Exception)
            {
                errorFlag = true;
            }
            if (errorFlag)
            {
                errorMessage = "Utilities::getAttributeString - Impossible to retrieve the attribute: " + attribute + " from the tag :" + tagName;
            }
            return strValue;
        }
    }

}

/*
 * Keeps one process-wide record of the most recent error and raises PropertyChanged when its code,
 * description or name changes. Callers can record an error in four ways: with a code and text;
 * with a source file and line; with a format string plus up to four string parameters; or from an
 * XML error report. For the XML report, the first Error element is parsed and routed to one of the
 * other three. Every recording path ends in SetAPIErrorWithDescription, which stores the code and
 * text and finds a symbolic name for the code by reflection over ErrorID. All changes happen under
 * one static lock, which the nested setter calls re-enter. GetErrorObject parses the same XML but
 * returns the values instead of storing them, touching the shared record only on failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.ComponentModel;
using System.Reflection;

/// @file Error.cs @brief This file defines the Error class and properties/methods in the Error class

namespace iAnywhere.SyncApi
{
    /// public class Error @brief Error class definition and properties/methods.
    /// This class implemented as singleton. It's main purpose
    /// is to hold the recent error that have happened.
    public sealed class Error : INotifyPropertyChanged
    {
        /// <summary>
        /// Stored with each error; in the XML report these are spelled as the CnstVal_ texts below
        /// and converted by TextToErrorAttributes.
        /// </summary>
        internal enum Attributes
        {
            KnownErrorWithLocalizedText = 0,
            KnownErrorWithHardcodedText = 1


        }
        /// <summary>
        /// Element names of the XML error report read by ParseErrorString and GetErrorObject;
        /// CnstTag_Code and CnstTag_Description also serve as the property names passed to
        /// PropertyChanged.
        /// </summary>
        internal const String CnstTag_ErrorList = "ErrorList";
        internal const String CnstTag_Error = "Error";
        internal const String CnstTag_Code = "Code";
        internal const String CnstTag_Attributes = "ErrorAttributes";
        internal const String CnstTag_Description = "Description";
        internal const String CnstTag_SourceName = "SourceName";
        internal const String CnstTag_SourceLine = "SourceLine";
        internal const String CnstTag_FormatString = "FormatString";
        internal const String CnstTag_ParameterList = "ParameterList";
        internal const String CnstTag_Parameter = "Parameter";
        internal const String CnstVal_KnownErrorWithLocalizedText = "KnownErrorWithLocalizedText";
        internal const String CnstVal_KnownErrorWithHardcodedText = "KnownErrorWithHardcodedText";
        /// <summary>
        /// SetAPIErrorWithXmlString only tries to parse input containing this exact text; anything
        /// else is recorded as an invalid engine error.
        /// </summary>
        internal const String CnstTag_ErrorList_Bracketed = "<ErrorList>";

        private int _code;

        // get: @brief return the error code
        // set: 
        /// public int Code @brief: error detail in type of int @return The error code
        public int Code
        {
            // Read under the same lock as the recording methods, so a reader on another thread
            // waits until a whole SetAPIError call finishes and never sees a new Code next to an
            // old Description.
            get
            {
                int retval = 0;
                lock (_lock)
                {

                    retval = _code;

                }

                return retval;
            }
            // Private, so only the recording methods and ClearError change the code; each change
            // notifies listeners while the lock is still held.
            private set
            {
                lock (_lock)
                {
                    _code = value;
                    OnPropertyChanged(CnstTag_Code);
                }
            }
        }

        // get: @brief return the error description
        // set: 
        /// public string Description @brief: error detail in a string format @return The error description
        public string Description
        {
            get
            {
                string retval = "";
                lock (_lock)
                {
                    retval = _description;
                }
                return retval;
            }
            private set
            {
                lock (_lock)
                {
                    _description = value;
                    OnPropertyChanged(CnstTag_Description);
                }



            }

        }
        // get: @brief return the error name
        // set: 
        /// public string Name @brief: error detail in a string format @return The error name
        public string Name
        {
            get
            {
                string retval = "";
                lock (_lock)
                {



                    retval = _name;

                }
                return retval;
            }
            // Filled by SetNameProperty rather than by callers; the notification uses the literal
            // text "Name", matching the property name.
            private set
            {
                lock (_lock)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }

        }

        private string _name = "";
        private string _description = "";

        /// <summary>
        /// private void Error() Constructor: private
        /// the constructor is private as the class implemented 
        /// as a singleton. 
        /// </summary>
        private string _formatString = "";
        private List<string> _parameters = new List<string>();
        private string _file = "";
        private int _line;
        private Attributes _attribute = Attributes.KnownErrorWithHardcodedText;
        /// <summary>
        /// Built during static initialization; the constructor does no work, so it does not depend
        /// on _lock, which is declared and initialized after it.
        /// </summary>
        static readonly Error _errorSingletonInstance = new Error();
        /// <summary>
        /// Static and shared by every method here; Monitor locks are re-entrant, which lets
        /// SetAPIErrorWithParameters call SetAPIErrorWithDescription and the property setters while
        /// already holding it.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Private so _errorSingletonInstance stays the only instance.
        /// </summary>
        private Error()
        {

        }
        /// public string Error @brief: Singleton created the first time the class is used.
        public static Error ErrorInstance
        {
            get
            {
                return _errorSingletonInstance;
            }
        }


        /// <summary>
        /// Resets every field to its starting value; only Name, Code and Description raise
        /// PropertyChanged, one event each in that order, while the lock is held.
        /// </summary>
        internal void ClearError()
        {
            lock (_lock)
            {
                Name = "";
                Code = 0;
                Description = "";
                _formatString = "";
                // A fresh list rather than Clear(), since _parameters may be the very list a
                // caller handed to SetAPIErrorWithParameters and Clear() would empty it.
                _parameters = new List<string>();
                _file = "";
                _line = 0;
                _attribute = Attributes.KnownErrorWithHardcodedText;
            }

        }

        /// <summary>
        /// Returns whichever code ends up recorded, e.g. the report's own code on success or
        /// ERR_InvalidEngineErrorObject when the text is not an error report.
        /// </summary>
        internal int SetAPIErrorWithXmlString(string xmlString)
        {
            int retVal;
            lock (_lock)
            {
                // Null becomes empty text, which fails the tag check below and is recorded as an
                // invalid format with nothing appended.
                if (xmlString == null)
                {
                    xmlString = "";
                }
                // Only a substring check; the real validation is in ParseErrorString, which
                // records numbered format errors 1–9 for anything it cannot use.
                if (xmlString.Contains(CnstTag_ErrorList_Bracketed))
                {
                    retVal = ParseErrorString(xmlString);
                }
                else
                {
                    // The raw input is appended to the description so the unrecognized text can be
                    // inspected.
                    retVal = SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format: Please contact technical support. " + xmlString);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Turns the %n placeholders of formatString into .NET {n-1} items and fills them from
        /// parameterList, which must be non-null. Example: "Cannot open %1 (%2!s!)" with ["a.txt",
        /// "read"] becomes "Cannot open {0} ({1})" and then "Cannot open a.txt (read)". Returns the
        /// recorded code.
        /// </summary>
        internal int SetAPIErrorWithParameters(int code, string formatString, List<string> parameterList, string fileName, int lineNumber, Attributes attributes)
        {
            string newDescription;
            string newFormatStr = "";
            int recoverableCode;
            lock (_lock)
            {
                int paramCount = parameterList.Count;
                // One to four parameters are handled; the count picks the String.Format overload
                // with that many arguments and tells ChangeReplacementFormat how many %n markers
                // to convert.
                switch (paramCount)
                {
                    case 1:
                        newFormatStr = ChangeReplacementFormat(formatString, 1);
                        newDescription = String.Format(newFormatStr, parameterList[0]);
                        break;
                    case 2:
                        newFormatStr = ChangeReplacementFormat(formatString, 2);
                        newDescription = String.Format(newFormatStr, parameterList[0], parameterList[1]);
                        break;
                    case 3:
                        newFormatStr = ChangeReplacementFormat(formatString, 3);
                        newDescription = String.Format(newFormatStr, parameterList[0], parameterList[1], parameterList[2]);
                        break;
                    case 4:
                        newFormatStr = ChangeReplacementFormat(formatString, 4);
                        newDescription = String.Format(newFormatStr, parameterList[0], parameterList[1], parameterList[2], parameterList[3]);
                        break;
                    // Zero or more than four parameters records code 16033, with the count and raw
                    // format string as text. It returns early without storing the file, line,
                    // attributes or parameters.
                    default:
                        newDescription = String.Format("Invalid error paramterList: Please contact technical support. {0} {1}", parameterList.Count, formatString);
                        recoverableCode = SetAPIErrorWithDescription(16033, newDescription);
                        return recoverableCode;
                }
                // Reached only after formatting succeeded; an exception from
                // ChangeReplacementFormat or String.Format leaves these fields and the current
                // error untouched and propagates to the caller.
                _formatString = newFormatStr;
                // Keeps a reference to the caller's list, not a copy.
                _parameters = parameterList;
                _file = fileName;
                _line = lineNumber;
                _attribute = attributes;
                recoverableCode = SetAPIErrorWithDescription(code, newDescription);
            }
            return recoverableCode;
        }

        /// <summary>
        /// Same as SetAPIErrorWithDescription but also stores the source file, line and attribute
        /// of the error.
        /// </summary>
        internal int SetAPIErrorWithLineNumber(int code, string description, string fileName, int lineNumber, Attributes attributes)
        {
            int recoverableCode;
            lock (_lock)
            {

                _file = fileName;
                _line = lineNumber;
                _attribute = attributes;
                recoverableCode = SetAPIErrorWithDescription(code, description);
            }
            return recoverableCode;
        }

        /// <summary>
        /// Common end point of every recording path: sets Code, Description and then Name, raising
        /// three PropertyChanged events in that order. It returns the code unchanged, so callers
        /// can write "return SetAPIErrorWithDescription(...)".
        /// </summary>
        internal int SetAPIErrorWithDescription(int code, string description)
        {
            int returningCode;
            lock (_lock)
            {
                Code = code;
                Description = description;
                SetNameProperty(code);
                returningCode = code;
            }
            return returningCode;
        }

        /// <summary>
        /// Scans ErrorID's public static fields by reflection and takes the name of the first one
        /// whose value converts to the same int. Example: with no matching field, 18005 becomes
        /// "CustomTranslatorError18005" and 500 becomes "InvalidError500". Each assignment to Name
        /// raises PropertyChanged.
        /// </summary>
        private void SetNameProperty(int code)
        {
            Type errorClass = typeof(ErrorID);
            // GetFields does not promise any order, so two fields sharing a value may yield either
            // name.
            FieldInfo[] fields = errorClass.GetFields(BindingFlags.Public | BindingFlags.Static);
            int tempCode;
            foreach (FieldInfo fi in fields)
            {
                // A field whose value cannot convert to int does not end the search; the loop goes
                // on to the next field.
                try
                {
                    tempCode = 0;
                    tempCode = Convert.ToInt32(fi.GetValue(null));
                    if (tempCode == code)
                    {
                        Name = fi.Name;
                        // Returning here keeps the fallback names below from overwriting a matched
                        // name.
                        return;
                    }
                }
                catch (System.Exception)
                {
                    Name = string.Format("ExceptionError{0}", code);
                }
            }
            // Both bounds are inclusive: 18000 and 18999 both get the CustomTranslatorError form.
            if (code >= 18000 && code <= 18999)
            {
                Name = string.Format("CustomTranslatorError{0}", code);
            }
            else
            {
                Name = string.Format("InvalidError{0}", code);
            }
        }

        /// <summary>
        /// Reads the first Error inside the first ErrorList of the XML report, records it and
        /// returns the recorded code. Expected shape: ErrorList, then Error holding Code,
        /// ErrorAttributes, Description, SourceName, SourceLine, FormatString and an optional
        /// ParameterList of Parameter elements. Each structural problem records
        /// ERR_InvalidEngineErrorObject with its own numbered message (1–9), so the failure point
        /// can be told apart.
        /// </summary>
        private int ParseErrorString(string xmlErrorString)
        {

            XmlDocument xmlDoc = new XmlDocument();
            // Keeps the parser from resolving external resources such as DTDs or entities named in
            // the report.
            xmlDoc.XmlResolver = null;
            XmlNodeList nodeListError;
            XmlElement elementErrorLevel;

            XmlElement elementError;
            XmlNodeList nodeListChild;
            XmlNodeList nodeList;
            XmlElement elementChild;
            string strText = "";
            string strFormatStr = "";
            string strDescription = "";
            string strSourceName = "";
            List<string> tempParametrList = new List<string>();
            int lineNumber = 0;
            int tempCode = 0;
            Attributes tempAttributes = Attributes.KnownErrorWithLocalizedText;

            try
            {
                xmlDoc.LoadXml(xmlErrorString);
                // GetElementsByTagName searches all descendants, so ErrorList and Error are found
                // at any depth, and only the first of each is used.
                nodeList = xmlDoc.GetElementsByTagName(CnstTag_ErrorList);

                if (nodeList == null)
                {
                    return SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 1, please contact technical support");
                }
                if (nodeList.Count == 0)
                {
                    return SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 2, please contact technical support");
                }
                elementErrorLevel = ((XmlElement)nodeList.Item(0));
                if (elementErrorLevel.HasChildNodes == false)
                {
                    return SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 3, please contact technical support");
                }

                nodeListError = elementErrorLevel.GetElementsByTagName(CnstTag_Error);

                if (nodeListError == null)
                {
                    return SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 4, please contact technical support");
                }
                int i;
                // With no Error element this block is skipped and execution reaches the format 9
                // record at the end.
                if (nodeListError.Count > 0)
                {
                    elementError = ((XmlElement)nodeListError.Item(0));
                    if (elementError == null)
                    {
                        return SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 5, please contact technical support");
                    }
                    if (elementError.HasChildNodes == false)
                    {
                        return SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 6, please contact technical support");
                    }

                    // XmlNodeList.Item(0) returns null when a Code, ErrorAttributes, Description,
                    // SourceName, SourceLine or FormatString element is missing. The InnerText
                    // access then throws, and the catch records format 8. A non-integer Code or
                    // SourceLine, or an unknown attribute text, ends the same way.
                    nodeListChild = elementError.GetElementsByTagName(CnstTag_Code);
                    if (nodeListChild != null)
                    {
                        elementChild = ((XmlElement)nodeListChild.Item(0));
                        strText = elementChild.InnerText;
                        tempCode = XmlConvert.ToInt32(strText);
                    }
                    nodeListChild = elementError.GetElementsByTagName(CnstTag_Attributes);
                    if (nodeListChild != null)
                    {
                        elementChild = ((XmlElement)nodeListChild.Item(0));
                        strText = elementChild.InnerText;
                        tempAttributes = TextToErrorAttributes(strText);
                    }
                    nodeListChild = elementError.GetElementsByTagName(CnstTag_Description);
                    if (nodeListChild != null)
                    {
                        elementChild = ((XmlElement)nodeListChild.Item(0));
                        strDescription = elementChild.InnerText;
                    }
                    nodeListChild = elementError.GetElementsByTagName(CnstTag_SourceName);
                    if (nodeListChild != null)
                    {
                        elementChild = ((XmlElement)nodeListChild.Item(0));
                        strSourceName = elementChild.InnerText;
                    }
                    nodeListChild = elementError.GetElementsByTagName(CnstTag_SourceLine);
                    if (nodeListChild != null)
                    {
                        elementChild = ((XmlElement)nodeListChild.Item(0));
                        strText = elementChild.InnerText;
                        lineNumber = XmlConvert.ToInt32(strText);
                    }
                    nodeListChild = elementError.GetElementsByTagName(CnstTag_FormatString);
                    if (nodeListChild != null)
                    {
                        elementChild = ((XmlElement)nodeListChild.Item(0));
                        strFormatStr = elementChild.InnerText;
                    }
                    // ParameterList may be absent: Item(0) then gives null, which is checked, so
                    // the parameter list stays empty.
                    nodeList = elementError.GetElementsByTagName(CnstTag_ParameterList);
                    if (nodeList != null)
                    {
                        elementChild = ((XmlElement)nodeList.Item(0));
                        if (elementChild != null)
                        {
                            nodeListChild = elementChild.GetElementsByTagName(CnstTag_Parameter);
                            if (nodeListChild != null)
                            {
                                tempParametrList = new List<string>();
                                for (i = 0; i < nodeListChild.Count; i++)
                                {
                                    elementChild = ((XmlElement)nodeListChild.Item(i));
                                    strText = elementChild.InnerText;
                                    tempParametrList.Add(strText);
                                }
                            }
                        }
                    }
                    // A Code of zero is recorded as format 7. With parameters, the description is
                    // rebuilt from FormatString and the Description element is ignored, e.g. Code
                    // 42, FormatString "Bad %1", Parameter "x" gives "Bad x". Without parameters,
                    // Description is used as is.
                    if (tempCode != 0)
                    {
                        if (tempParametrList.Count > 0)
                        {
                            // An exception thrown inside this call, such as a FormatException, is
                            // caught below and recorded as format 8.
                            return SetAPIErrorWithParameters(tempCode, strFormatStr, tempParametrList, strSourceName, lineNumber, tempAttributes);
                        }
                        else
                        {
                            return SetAPIErrorWithLineNumber(tempCode, strDescription, strSourceName, lineNumber, tempAttributes);
                        }
                    }
                    else
                    {

                        return SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 7, please contact technical support");
                    }
                }
            }
            catch (System.Exception)
            {
                return SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 8, please contact technical support");
            }
            // Reached only when the ErrorList holds no Error element.
            return SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 9, please contact technical support");
        }

        /// <summary>
        /// Exact, case-sensitive match on the two CnstVal_ texts; any other text throws, which the
        /// callers' catch turns into a format error.
        /// </summary>
        private Attributes TextToErrorAttributes(string text)
        {
            switch (text)
            {
                case CnstVal_KnownErrorWithLocalizedText:
                    return Attributes.KnownErrorWithLocalizedText;
                case CnstVal_KnownErrorWithHardcodedText:
                    return Attributes.KnownErrorWithHardcodedText;
                default:
                    throw new System.Exception("Invalid ErrorAttribute");
            }
        }

        /// <summary>
        /// Rewrites %i markers into .NET format items: %i becomes {i-1}, and %i!fmt! becomes
        /// {i-1:fmt}, except that fmt "s" just drops the spec. Example with numOfParams 2: "%1 at
        /// %2!d!" turns into "{0} at {1:d}". Null or empty input comes back unchanged.
        /// </summary>
        private string ChangeReplacementFormat(string formatStr, int numOfParams)
        {
            // A count below 1 is treated as 4, the most SetAPIErrorWithParameters passes.
            if (numOfParams < 1)
            {
                numOfParams = 4;
            }
            if (String.IsNullOrEmpty(formatStr))
            {
                return formatStr;
            }

            for (int i = 1; i < numOfParams + 1; i++)
            {
                StringBuilder itemToReplace = new StringBuilder();
                StringBuilder itemToReplaceWith = new StringBuilder();
                itemToReplace.AppendFormat("%{0}", i);
                itemToReplaceWith.AppendFormat("{{{0}}}", i - 1);
                int itemlength = itemToReplace.Length;
                // Only the first occurrence decides whether a !fmt! spec follows; Replace below
                // then changes every occurrence of the exact marker text.
                int position = formatStr.IndexOf(itemToReplace.ToString());
                if (position >= 0)
                {
                    // A spec is recognized only when '!' comes right after the marker; the text up
                    // to the next '!' is the spec, and the whole %i!fmt! is replaced in one step.
                    if ((position + itemlength) < formatStr.Length && formatStr[position + itemlength] == '!')
                    {
                        int startFormat = position + itemlength;
                        int endFormat = formatStr.IndexOf('!', startFormat + 1);
                        string localeFormat = formatStr.Substring(startFormat + 1, endFormat - startFormat - 1);
                        itemToReplace.AppendFormat("!{0}!", localeFormat);
                        if (localeFormat != "s")
                        {
                            // Both inserts go just before the closing brace, turning {1} into {1:}
                            // and then {1:d}.
                            itemToReplaceWith.Insert(itemToReplaceWith.Length - 1, ":");
                            itemToReplaceWith.Insert(itemToReplaceWith.Length - 1, localeFormat);
                        }
                    }
                    formatStr = formatStr.Replace(itemToReplace.ToString(), itemToReplaceWith.ToString());
                }
            }
            return formatStr;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised under the shared lock, so handlers run on the thread that made the change while
        /// the lock is held; a handler reading the properties on that thread re-enters the lock
        /// without blocking.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            lock (_lock)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }

            }
        }

        /// <summary>
        /// Parses an XML error report like ParseErrorString but returns its code, description,
        /// source file, line and attribute as an ErrorObject instead of recording them. On success
        /// the shared error is left alone. Every failure records ERR_InvalidEngineErrorObject with
        /// a numbered message (10–18) and returns null, so callers must check for null.
        /// </summary>
        internal ErrorObject GetErrorObject(string xmlErrorString)
        {

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            XmlNodeList nodeListError;
            XmlElement elementErrorLevel;

            XmlElement elementError;
            XmlNodeList nodeListChild;
            XmlNodeList nodeList;
            XmlElement elementChild;
            string strText = "";
            string strDescription = "";
            string strSourceName = "";
            List<string> tempParametrList = new List<string>();
            int lineNumber = 0;
            int tempCode = 0;
            Attributes tempAttributes = Attributes.KnownErrorWithLocalizedText;

            try
            {
                // There is no "<ErrorList>" pre-check or null substitution here; null or
                // unparsable text throws and is recorded as format 17.
                xmlDoc.LoadXml(xmlErrorString);
                nodeList = xmlDoc.GetElementsByTagName(CnstTag_ErrorList);

                if (nodeList == null)
                {
                    SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 10, please contact technical support");
                    return null;
                }
                if (nodeList.Count == 0)
                {
                    SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 11, please contact technical support");
                    return null;
                }
                elementErrorLevel = ((XmlElement)nodeList.Item(0));
                if (elementErrorLevel.HasChildNodes == false)
                {
                    SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 12, please contact technical support");
                    return null;
                }

                nodeListError = elementErrorLevel.GetElementsByTagName(CnstTag_Error);

                if (nodeListError == null)
                {
                    SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 13, please contact technical support");
                    return null;
                }
                int i;
                if (nodeListError.Count > 0)
                {
                    elementError = ((XmlElement)nodeListError.Item(0));
                    if (elementError == null)
                    {
                        SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 14, please contact technical support");
                        return null;
                    }
                    if (elementError.HasChildNodes == false)
                    {
                        SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 15, please contact technical support");
                        return null;
                    }

                    nodeListChild = elementError.GetElementsByTagName(CnstTag_Code);
                    if (nodeListChild != null)
                    {
                        elementChild = ((XmlElement)nodeListChild.Item(0));
                        strText = elementChild.InnerText;
                        tempCode = XmlConvert.ToInt32(strText);
                    }
                    nodeListChild = elementError.GetElementsByTagName(CnstTag_Attributes);
                    if (nodeListChild != null)
                    {
                        elementChild = ((XmlElement)nodeListChild.Item(0));
                        strText = elementChild.InnerText;
                        tempAttributes = TextToErrorAttributes(strText);
                    }
                    nodeListChild = elementError.GetElementsByTagName(CnstTag_Description);
                    if (nodeListChild != null)
                    {
                        elementChild = ((XmlElement)nodeListChild.Item(0));
                        strDescription = elementChild.InnerText;
                    }
                    nodeListChild = elementError.GetElementsByTagName(CnstTag_SourceName);
                    if (nodeListChild != null)
                    {
                        elementChild = ((XmlElement)nodeListChild.Item(0));
                        strSourceName = elementChild.InnerText;
                    }
                    nodeListChild = elementError.GetElementsByTagName(CnstTag_SourceLine);
                    if (nodeListChild != null)
                    {
                        elementChild = ((XmlElement)nodeListChild.Item(0));
                        strText = elementChild.InnerText;
                        lineNumber = XmlConvert.ToInt32(strText);
                    }
                    nodeListChild = elementError.GetElementsByTagName(CnstTag_FormatString);
                    if (nodeListChild != null)
                    {
                        elementChild = ((XmlElement)nodeListChild.Item(0));
                        strText = elementChild.InnerText;

                    }
                    nodeList = elementError.GetElementsByTagName(CnstTag_ParameterList);
                    if (nodeList != null)
                    {
                        elementChild = ((XmlElement)nodeList.Item(0));
                        if (elementChild != null)
                        {
                            nodeListChild = elementChild.GetElementsByTagName(CnstTag_Parameter);
                            if (nodeListChild != null)
                            {
                                tempParametrList = new List<string>();
                                for (i = 0; i < nodeListChild.Count; i++)
                                {
                                    elementChild = ((XmlElement)nodeListChild.Item(i));
                                    strText = elementChild.InnerText;
                                    tempParametrList.Add(strText);
                                }
                            }
                        }
                    }

                    // A Code of zero is recorded as format 16; a returned ErrorObject carries the
                    // Description element's text.
                    if (tempCode != 0)
                    {
                        return new ErrorObject(tempCode, strDescription, strSourceName, lineNumber, tempAttributes);
                    }
                    else
                    {
                        SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 16, please contact technical support");
                        return null;
                    }
                }
            }
            catch (System.Exception)
            {
                SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 17, please contact technical support");
                return null;
            }
            SetAPIErrorWithDescription(ErrorID.ERR_InvalidEngineErrorObject, "Invalid error format 18, please contact technical support");
            return null;
        }
    } // public sealed class Error

    /// internal class ErrorObject @brief: Internal structure for holding error information
    internal class ErrorObject
    {
        /// <summary>
        /// Plain holder for one parsed error's values, set by the constructor; the fields are
        /// internal and writable.
        /// </summary>
        internal int _errorCode;
        internal string _description;
        internal string _sourceFile;
        internal int _sourceLine;
        internal Error.Attributes _errorAttributes;
        internal ErrorObject(int errorCode, string description, string sourceFile, int sourceLine, Error.Attributes errorAttributes)
        {
            _errorCode = errorCode;
            _description = description;
            _sourceFile = sourceFile;
            _sourceLine = sourceLine;
            _errorAttributes = errorAttributes;
        }
    } // internal class ErrorObject
} // namespace iAnywhere.SyncApi

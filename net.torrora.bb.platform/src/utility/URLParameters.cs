using System;
using System.Text;
using System.Collections;

namespace net.torrora.bb.platform.utility
{
	public class URLParameters 
	{
		/// <summary>The hashtable that stores the URL parameters as name/value.</summary>
		private Hashtable _parameters;
		/// <summary>Initialized an instance of URLParameters without any parameters.</summary>
		public URLParameters() 
		{
			_parameters = new Hashtable();
		}
		/// <summary>Initializes an instance of URLParameters from a string representation
		/// of the parameters. The string usually comes from the json/v1/services/* APIs.</br></br>
		/// The URL must 
		/// follow the pattern below:</br>
		///		/URI/to/resource;param1=value1;param2=value2;param3=value3</br></br>
		///	In the above example "/URI/to/resource" is the "unparameterized URL" so the 
		/// method will assume its content before the first occurence of the semi-colon character.
		/// </summary>
		/// <param name="url">The string URL containing parameters in the form of key/value pairs separated by the semi-colon character.</param>		
		public URLParameters(String url) : this()
		{
			String parameters;
			// With no ';' the whole string is the unparameterized URL, so there are no parameters.
			parameters = url.IndexOf(';') < 0 ? String.Empty : url.Substring(url.IndexOf(';') + 1); 
			// Parse the URL string parameters and set all the key,value pairs in the _parameters hashtable.
			Hashtable parsed = net.torrora.bb.platform.utility.Utility.StringTokens(parameters, ";", "=");
			foreach (DictionaryEntry entry in parsed)
			{
				_parameters[entry.Key.ToString().ToLower()] = entry.Value;
			}
		}

		/// <summary> Adds or replaces a parameter name/value pair in the hashtable.</summary>
		/// <param name="paramName">The name of the parameter.</param>
		/// <param name="paramValue">The value of the parameter.</param>
		public virtual void setParameter(String paramName, String paramValue) 
		{
			setParameter(paramName, paramValue, true);
		}
		/// <summary> Adds or replaces a parameter name/value pair in the hashtable.</summary>
		/// <param name="paramName">The name of the parameter.</param>
		/// <param name="paramValue">The value of the parameter.</param>
		/// <param name="override">If override is false, then does not replace the parameter if it already exists.</param>
		public virtual void setParameter(String paramName, String paramValue, bool @override) 
		{
			// Names are stored lowercased and trimmed; every lookup applies the same
			// normalization, so "Key " and "key" are the same entry.
			paramName = paramName.ToLower();
			paramName = paramName.Trim();
			if (!@override && _parameters.Contains(paramName)) 
			{
				return ;
			}
			// A null value is stored as empty, which ToString writes as a bare name with no '='.
			if (paramValue == null)
			{
				paramValue = String.Empty;
			}
			paramValue = paramValue.Trim();
			_parameters[paramName] = paramValue;
		}


		/// <summary>Returns the parameter value if it can find the parameter, otherwise return null</summary>
		public virtual String getParameter(String paramName)
		{
			// Keys loaded through the URL constructor are trimmed and lowercased, so
			// mixed-case names from the URL are found here.
			String value = (String) _parameters[paramName.ToLower().Trim()];
			return value;
		}
	
		/// <summary>Returns the parameter value if it can find the parameter, 
		/// otherwise return defaultValue</summary>
		public virtual String getParameter(String param, String defaultValue)
		{
			String value = getParameter(param);
			if (value != null)
				return value;
			return defaultValue;
		}

		/// <summary>Removes the parameter from the hashtable.</summary>
		/// <param name="paramName">The parameter name.</param>
		/// <returns>The value associated with that parameter. It the parameter
		/// does not exists, returns null.</returns>
		public virtual String removeParameter(String paramName)
		{
			String paramNameLower = paramName.ToLower();
			paramNameLower = paramNameLower.Trim();
			Object value = _parameters[paramNameLower];

			_parameters.Remove(paramNameLower);
			return (String) value;
		}

		/// <returns>The parameters URL
		/// (i.e. the URL that follows the ';' character) into a String.
		/// This can be "re-appended" to the base URL if needed.</returns>
		public override String ToString() 
		{  
			StringBuilder paramString = new StringBuilder();
			// Hashtable order is not defined, so the parameter order in the output may differ from
			// the input.
			if (_parameters.Keys.Count > 0) 
			{
				IEnumerator keys =  _parameters.Keys.GetEnumerator();
				while (keys.MoveNext()) 
				{
					Object key = keys.Current;
					paramString.Append(';').Append(key);
					String paramValue =(String) _parameters[key];
					if (paramValue.Length != 0) 
					{
						paramString.Append('=').Append(paramValue);
					}
				}
			}
			return paramString.ToString();
		}
	}
}

using System;
using System.ComponentModel;
using System.Reflection;

namespace Torrora.Common.Utilities.Attributes
{
    /// <summary>
    /// A description taken from a resource class: the text of its static string property named resourceName (the
    /// media engine describes its selection modes by the shell's Language strings this way).
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedResourceDescriptionAttribute : DescriptionAttribute
    {
        private readonly string _resourceName;
        private readonly Type _resourceType;

        public LocalizedResourceDescriptionAttribute(string resourceName, Type resourceType)
        {
            _resourceName = resourceName;
            _resourceType = resourceType;
        }

        public override string Description
        {
            get
            {
                PropertyInfo property = _resourceType.GetProperty(_resourceName,
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                return property != null ? (string)property.GetValue(null, null) : _resourceName;
            }
        }
    }
}

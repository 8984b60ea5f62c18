/*
 * Holds policy values in a dictionary keyed by PolicyItem. AddPolicy inserts a value or overwrites
 * an existing one. The typed getters read that dictionary and convert the stored object to the
 * type requested, returning null when the key is absent. DevicePin is kept apart from the
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CalneVio.Common.Policy
{
    /// <summary>
    /// 策略提交类
    /// </summary>
    public class PolicySet : IPolicySet
    {
        #region Member
        /// <summary>
        /// Internal, so other code in the assembly can read or replace the dictionary directly.
        /// Values are untyped and may be null.
        /// </summary>
        internal Dictionary<PolicyItem, Object> Policies;
        uint _devicePin;
        #endregion

        #region Constructor

        /// <summary>
        /// 构造器
        /// </summary>
        public PolicySet()
        {
            Policies = new Dictionary<PolicyItem, Object>();
        }
        #endregion

        #region IPolicySet

        /// <summary>
        /// 添加策略
        /// </summary>
        /// <param name="policyItem">策略类型</param>
        /// <param name="data">策略</param>
        public void AddPolicy(PolicyItem policyItem, object data)
        {
            // The last write wins: adding an existing item replaces its value instead of throwing.
            if (Policies.ContainsKey(policyItem))
            {
                Policies[policyItem] = data;
            }
            else
            {
                Policies.Add(policyItem, data);
            }
        }

        /// <summary>
        /// 获取指定类型的策略
        /// </summary>
        /// <typeparam name="T">策略类型</typeparam>
        /// <param name="item">策略项</param>
        /// <returns>策略</returns>
        public T? GetValue<T>(PolicyItem item)  where T : struct
        {
            if (Policies == null || Policies.Count == 0)
            {
                return null;
            }
            if (!Policies.ContainsKey(item))
            {
                return null;
            }

            Type type = Nullable.GetUnderlyingType(typeof(T));
            if (type == typeof(Boolean))
            {
                return null;
            }
            try
            {
                // The conversion goes through the string form of the stored value. For example,
                // with T as int, a stored 30 becomes "30" and then 30. A null value makes ToString
                // throw, the catch swallows it, and default(T) is returned, which is 0 for int.
                // The same happens when the converter cannot read strings. A present but
                // unconvertible item therefore yields default(T), while a missing item yields
                // null.
                TypeConverter typeConverter = TypeDescriptor.GetConverter(typeof(T));
                if (typeConverter.CanConvertFrom(typeof(string)))
                {
                    return (T)typeConverter.ConvertFrom(Policies[item].ToString());
                }
            }
            catch
            {
            }

            return default(T);
        }

        /// <summary>
        /// 获取String类型的策略
        /// </summary>
        /// <param name="item">策略项</param>
        /// <returns>策略，不存在返回Null</returns>
        public string GetValue(PolicyItem item)
        {
            if (Policies == null || Policies.Count == 0 || !Policies.ContainsKey(item))
            {
                return null;
            }
            try
            {
                // The as cast returns null for non-string values, so a stored int 5 comes back as
                // null rather than "5".
                return Policies[item] as string;
            }
            catch
            { }
            return null;
        }
        #endregion
        
        #region IPolicySet成员

        /// <summary>
        /// 获取Bool项
        /// </summary>
        /// <param name="item">策略项</param>
        /// <returns>bool项</returns>
        public bool? GetBoolValue(PolicyItem item)
        {
            if (Policies == null ||Policies.Count == 0)
            {
                return null;
            }
            if (Policies.ContainsKey(item) && Policies[item] != null)
            {
                try
                {
                    // Convert.ToBoolean accepts bools, numbers (any non-zero value is true) and
                    // the strings "true" or "false" in any case. Other strings, such as "1", throw
                    // FormatException, which is caught, and the method returns null.
                    return Convert.ToBoolean(Policies[item]);
                }
                catch
                {
                }
            }
                return null;
        }

        /// <summary>
        /// Stored outside Policies, so AddPolicy and the getters never see or change it.
        /// </summary>
        public uint DevicePin
        {
            get
            {
                return _devicePin;
            }
            set
            {
                _devicePin = value;
            }
        }
        #endregion
    }
}

/*
 * Reads and writes preference values at several levels: a scope-wide value by XPath, then a
 * translator's general, profile or contract element. Every getter returns a Boolean and writes its
 * value into a ref argument, so callers must check the result and pass an assigned variable. Save
 * and Revert take either a scope or a translator name, matching the two ways values are addressed.
 */
using System;

namespace iAnywhere.SyncApi
{
    public interface IPreferencesManager
    {
        /// <summary>
        /// Scope overloads take a PreferenceScope; User equals PrefScope_General, so passing either
        /// name addresses the same value 1.
        /// </summary>
        bool GetBool(PreferenceScope Scope, String XPath, ref bool ReturnValue);
        bool SetBool(PreferenceScope Scope, String XPath, bool SetValue);
        bool GetInteger(PreferenceScope Scope, String XPath, ref int ReturnValue);
        bool SetInteger(PreferenceScope Scope, String XPath, int SetValue);
        bool GetText(PreferenceScope Scope, String XPath, ref String ReturnValue);
        bool SetText(PreferenceScope Scope, String XPath, String SetValue);
        /// <summary>
        /// Encrypted text has its own get and set pair, and no encrypted setter in any overload
        /// takes a validation flag.
        /// </summary>
        bool GetEncryptedText(PreferenceScope Scope, String XPath, ref String ReturnValue);
        bool SetEncryptedText(PreferenceScope Scope, String XPath, String SetValue);
        /// <summary>
        /// GetValue hands back an untyped Object through ref, so the caller must cast it to the
        /// expected type.
        /// </summary>
        bool GetValue(PreferenceScope Scope, String XPath, ref Object ReturnValue);
        bool SetValue(PreferenceScope Scope, String XPath, Object SetValue);

        bool GetBool(String translator, String XPath, ref bool ReturnValue);
        /// <summary>
        /// Translator-addressed setters take an extra OnlyPerformValidation Boolean that the
        /// scope-addressed setters lack.
        /// </summary>
        bool SetBool(String translator, String XPath, bool SetValue, bool OnlyPerformValidation);
        bool GetInteger(String translator, String XPath, ref int ReturnValue);
        bool SetInteger(String translator, String XPath, int SetValue, bool OnlyPerformValidation);
        bool GetText(String translator, String XPath, ref String ReturnValue);
        bool SetText(String translator, String XPath, String SetValue, bool OnlyPerformValidation);
        bool GetEncryptedText(String translator, String XPath, ref String ReturnValue);
        bool SetEncryptedText(String translator, String XPath, String SetValue);
        bool GetValue(String translator, String XPath, ref Object ReturnValue);
        bool SetValue(String translator, String XPath, Object SetValue, bool OnlyPerformValidation);

        /// <summary>
        /// The General overloads address a translator element by name rather than by XPath.
        /// </summary>
        bool GetGeneralBool(String translator, String element, ref bool ReturnValue);
        bool SetGeneralBool(String translator, String element, bool SetValue, bool OnlyPerformValidation);
        bool GetGeneralInteger(String translator, String element, ref int ReturnValue);
        bool SetGeneralInteger(String translator, String element, int SetValue, bool OnlyPerformValidation);
        bool GetGeneralText(String translator, String element, ref String ReturnValue);
        bool SetGeneralText(String translator, String element, String SetValue, bool OnlyPerformValidation);
        bool GetGeneralEncryptedText(String translator, String element, ref String ReturnValue);
        bool SetGeneralEncryptedText(String translator, String element, String SetValue);
        bool GetGeneralValue(String translator, String element, ref Object ReturnValue);
        bool SetGeneralValue(String translator, String element, Object SetValue, bool OnlyPerformValidation);

        /// <summary>
        /// The Profile overloads add an int profileId before the element name.
        /// </summary>
        bool GetProfileBool(String translator, int profileId, String element, ref bool ReturnValue);
        bool SetProfileBool(String translator, int profileId, String element, bool SetValue, bool OnlyPerformValidation);
        bool GetProfileInteger(String translator, int profileId, String element, ref int ReturnValue);
        bool SetProfileInteger(String translator, int profileId, String element, int SetValue, bool OnlyPerformValidation);
        bool GetProfileText(String translator, int profileId, String element, ref String ReturnValue);
        bool SetProfileText(String translator, int profileId, String element, String SetValue, bool OnlyPerformValidation);
        bool GetProfileEncryptedText(String translator, int profileId, String element, ref String ReturnValue);
        bool SetProfileEncryptedText(String translator, int profileId, String element, String SetValue);
        bool GetProfileValue(String translator, int profileId, String element, ref Object ReturnValue);
        bool SetProfileValue(String translator, int profileId, String element, Object SetValue, bool OnlyPerformValidation);

        /// <summary>
        /// The Contract overloads need profileId and then contractId; swapping the two ints still
        /// compiles, so their order must be checked by eye.
        /// </summary>
        bool GetContractBool(String translator, int profileId, int contractId, String element, ref bool ReturnValue);
        bool SetContractBool(String translator, int profileId, int contractId, String element, bool SetValue, bool OnlyPerformValidation);
        bool GetContractInteger(String translator, int profileId, int contractId, String element, ref int ReturnValue);
        bool SetContractInteger(String translator, int profileId, int contractId, String element, int SetValue, bool OnlyPerformValidation);
        bool GetContractText(String translator, int profileId, int contractId, String element, ref String ReturnValue);
        bool SetContractText(String translator, int profileId, int contractId, String element, String SetValue, bool OnlyPerformValidation);
        bool GetContractEncryptedText(String translator, int profileId, int contractId, String element, ref String ReturnValue);
        bool SetContractEncryptedText(String translator, int profileId, int contractId, String element, String SetValue);
        bool GetContractValue(String translator, int profileId, int contractId, String element, ref Object ReturnValue);
        bool SetContractValue(String translator, int profileId, int contractId, String element, Object SetValue, bool OnlyPerformValidation);

        /// <summary>
        /// GetXml and SetXml take only a scope and have no translator overload.
        /// </summary>
        bool GetXml(PreferenceScope Scope, String XPath, ref String ReturnValue);
        bool SetXml(PreferenceScope Scope, String XPath, String SetValue);

        bool Save(PreferenceScope scope);
        bool Save(string translator);
        bool Revert(PreferenceScope scope);
        bool Revert(string translator);
        bool GetTransXml(int profileId, int contractId, int appId, String XPath, ref String xmlString);
        /// <summary>
        /// Unlike the other setters, SetTransXml takes its xml string by ref, so the argument must
        /// be an assignable variable that the call may change.
        /// </summary>
        bool SetTransXml(int profileId, int contractId, int appId, String XPath, ref String xmlString);
        /// <summary>
        /// GetTransText looks up text by an int resId for a profile, contract and app triple.
        /// </summary>
        bool GetTransText(int profileId, int contractId, int appId, int resId, ref String retString);
    }
}

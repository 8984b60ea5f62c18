/*
 * Lists translators filtered by eTransListContains, whose bit values can be combined;
 * GetNextTranslator takes no filter, so its filter and position can only come from state the
 * object holds after GetFirstTranslator.
 */
using System;
using NorriRix;

namespace iAnywhere.SyncApi
{
    public interface ITranslatorList
    {
        Object GetTranslatorList(eTransListContains theDefaultOrOtherTranslators);
        int GetTranslatorCount(eTransListContains theDefaultOrOtherTranslators);
        Translator GetFirstTranslator(eTransListContains theDefaultOrOtherTranslators);
        Translator GetNextTranslator();
        Translator GetDefaultTranslator();
        Translator GetTranslatorByName(string TranslatorName);   
    }
}

/*
 * Maps Google contact entries to and from a flat set of named string and date fields for
 * synchronization. GetDataSources creates the contacts service with the user's credentials and
 * returns one data source for the default contacts feed. LoadEntries then pages through that feed
 * into Entries, and GetFieldDataMap turns each entry into a field map keyed by the IDs that
 * GetFields declares. In the other direction, SetStringField and SetDateField write one field at a
 * time into EditEntry, creating, updating or removing the matching organization, email, phone,
 * address, website or IM element. The field ID constants are the keys shared by all these methods,
 * so a field must use the same ID in each.
 */
using System;
using System.Collections.Generic;
using Google.GData.Calendar;
using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Extensions;
using System.Web;

namespace iAnywhere.SyncApi.Translators.Google
{
    /// <summary>
    /// Contact archive: EditEntry, Entries, m_fields, GoogleService and the error helpers are
    /// inherited, and this class supplies the contact field mapping and the feed access.
    /// </summary>
    class GoogleContactArchive : GoogleBaseArchive, IGoogleContactArchive
    {
        // Data fields
        protected const string BIRTHDAY = "Birthday";
        /// <summary>
        /// Field IDs: each one is a FieldInfo ID in GetFields, a branch in SetStringField and a key
        /// in the map GetFieldDataMap builds, so a rename must be made in all three places. CONTENT
        /// carries the notes text.
        /// </summary>
        protected const string CONTENT = "Content";
        protected const string FIRST_NAME = "FirstName";
        protected const string MIDDLE_NAME = "MiddleName";
        protected const string LAST_NAME = "LastName";
        protected const string NAME_PREFIX = "NamePrefix";
        protected const string ORG_NAME = "OrgName";
        protected const string ORG_TITLE = "OrgTitle";
        protected const string HOME_EMAIL = "HomeEmail";
        protected const string OTHER_EMAIL = "OtherEmail";
        protected const string WORK_EMAIL = "WorkEmail";
        protected const string HOME_PHONE = "HomePhone";
        protected const string OTHER_PHONE = "OtherPhone";
        protected const string WORK_PHONE = "WorkPhone";
        protected const string MOBILE_PHONE = "MobilePhone";
        protected const string HOME_FAX = "HomeFax";
        protected const string OTHER_FAX = "OtherFax";
        protected const string WORK_FAX = "WorkFax";
        protected const string HOME_ADDRESS = "HomeAddress";
        protected const string OTHER_ADDRESS = "OtherAddress";
        protected const string WORK_ADDRESS = "WorkAddress";
        protected const string HOME_WEBSITE = "HomeWebsite";
        protected const string OTHER_WEBSITE = "OtherWebsite";
        protected const string WORK_WEBSITE = "WorkWebsite";
        protected const string IM_ADDRESS = "IMAddress";
        /// <summary>
        /// IM fields are positional: IMAddress, IMAddress2 and IMAddress3 read and write the first,
        /// second and third IM entries, not entries chosen by rel.
        /// </summary>
        protected const string IM_ADDRESS2 = "IMAddress2";
        protected const string IM_ADDRESS3 = "IMAddress3";
        
        /// <summary>
        /// These rel strings are written to and matched against websites only; the other element
        /// types use the library's ContactsRelationships values.
        /// </summary>
        protected const string REL_HOME = "home";
        protected const string REL_OTHER = "other";
        protected const string REL_WORK = "work";
        /// <summary>
        /// Null and this value both count as an empty field, which removes list elements rather
        /// than storing a blank.
        /// </summary>
        protected const string EMPTY = "";

        /// <summary>
        /// Tells the base class that this archive handles the contact type.
        /// </summary>
        public GoogleContactArchive() : base(MAPPED_TYPE.MAPPED_CONTACT) { }

        /// <summary>
        /// Writes one field into EditEntry. Null or empty input removes the matching email, phone,
        /// address, website or IM element. Scalar fields such as the names, birthday and notes
        /// simply take the null or empty value. The method returns true whenever no exception
        /// occurs, including for an ID that matches no branch, which changes nothing.
        /// </summary>
        public override bool SetStringField(string strFieldID, string strFieldData)
        {
            // Set to true only after every step has run, so any exception leaves it false.
            bool fResult = false;
            // The value is stored as given. The library escapes it when the entry is written, so
            // GetFieldDataMap reads back the same text.
            string encodedFieldData = strFieldData;
            // The empty test runs on the stored text, which is the raw input.
            bool isNull = (encodedFieldData == null || EMPTY == encodedFieldData);
            // The cast runs before the try, so an EditEntry that is not a ContactEntry throws out
            // of the method instead of being logged.
            global::Google.GData.Contacts.ContactEntry entry = (global::Google.GData.Contacts.ContactEntry)EditEntry;
            try
            {
                // The name branches dereference entry.Name, which NewEntry sets. A null Name
                // throws here, the catch logs it, and the method returns false.
                if (NAME_PREFIX == strFieldID)
                    entry.Name.NamePrefix = encodedFieldData;
                else if (FIRST_NAME == strFieldID)
                    entry.Name.GivenName = encodedFieldData;
                else if (MIDDLE_NAME == strFieldID)
                    entry.Name.AdditonalName = encodedFieldData;
                else if (LAST_NAME == strFieldID)
                    entry.Name.FamilyName = encodedFieldData;
                else if (BIRTHDAY == strFieldID)
                    entry.Birthday = encodedFieldData;
                else if (CONTENT == strFieldID)
                    entry.Content.Content = encodedFieldData;
                else if (ORG_TITLE == strFieldID || ORG_NAME == strFieldID)
                {
                    // Only the first organization is used. With none present, a non-empty value
                    // creates a work organization. With none present and an empty value, index
                    // becomes 0, but the Count check below skips all further work.
                    int index = -1;
                    ExtensionCollection<Organization> organizations = entry.Organizations;
                    if (organizations.Count == 0 && !isNull)
                    {
                        Organization orginization = new Organization();
                        orginization.Rel = ContactsRelationships.IsWork;
                        index = entry.Organizations.Add(orginization);
                        organizations = entry.Organizations;
                    }
                    else
                        index = 0;// get the first organization
                    // Guards against the empty-collection case reached through the else branch
                    // above.
                    if (0 <= index && 0 < entry.Organizations.Count)
                    {
                        if (ORG_TITLE == strFieldID)
                            organizations[0].Title = encodedFieldData;
                        else if (ORG_NAME == strFieldID)
                            organizations[0].Name = encodedFieldData;
                        // Clearing both title and name deletes the organization. For example, with
                        // title "CEO" and name null, setting OrgTitle to "" leaves both empty, and
                        // RemoveAt(0) drops the organization.
                        if ((null == organizations[0].Title || EMPTY == organizations[0].Title)
                            && (null == organizations[0].Name || EMPTY == organizations[0].Name))
                            organizations.RemoveAt(0);
                    }
                }
                else if (HOME_EMAIL == strFieldID || WORK_EMAIL == strFieldID ||
                    OTHER_EMAIL == strFieldID)
                {
                    // Look for the proper existing email entry
                    int index = -1;
                    // The email, phone, address and website branches share one index scheme. The
                    // search leaves index at the first element with the wanted rel, or at Count
                    // when none matches. -1 means the list was empty, and -2 marks a removal
                    // already done.
                    ExtensionCollection<EMail> emails = entry.Emails;
                    if (0 < entry.Emails.Count)
                    {
                        index = 0;
                        // The first element with the wanted rel wins, the same one GetFieldDataMap
                        // reads back.
                        foreach (EMail email in emails)
                        {
                            if ((WORK_EMAIL == strFieldID && email.Work) ||
                                (HOME_EMAIL == strFieldID && email.Home) ||
                                (OTHER_EMAIL == strFieldID && email.Other))
                                break;
                            else
                                index++;
                        }
                        // A match with an empty value removes that email. Setting index to -2
                        // keeps both the add step and the assignment below from running.
                        if (index < emails.Count)
                        {
                            if (isNull)
                            {
                                emails.RemoveAt(index);
                                index = -2;
                            }
                        }
                    }
                    // Not found, then create new EMail
                    if (-1 == index || index == emails.Count)
                    {
                        // Example: with emails [home, work] and OtherEmail "a@b", the search ends
                        // at index 2 == Count, so an email is appended and the index Add returns
                        // is used. With an empty value, the index becomes -1 and nothing is added.
                        if (!isNull)
                            index = emails.Add(new EMail());
                        else
                            index = -1;
                    }
                    // Reached with a matched or a new element. The rel is set each time, so a new
                    // element gets the type that later searches and reads look for.
                    if (0 <= index)
                    {
                        emails[index].Address = encodedFieldData;

                        if (HOME_EMAIL == strFieldID)
                            emails[index].Rel = ContactsRelationships.IsHome;
                        else if (WORK_EMAIL == strFieldID)
                            emails[index].Rel = ContactsRelationships.IsWork;
                        else if (OTHER_EMAIL == strFieldID)
                            emails[index].Rel = ContactsRelationships.IsOther;
                    }
                }
                else if (HOME_PHONE == strFieldID || OTHER_PHONE == strFieldID ||
                    WORK_PHONE == strFieldID || MOBILE_PHONE == strFieldID ||
                    HOME_FAX == strFieldID || OTHER_FAX == strFieldID ||
                    WORK_FAX == strFieldID)
                {
                    // Look for existed the phone number with given type
                    int index = -1;
                    // Same search, remove and add steps as the emails. Mobile and the three fax
                    // kinds have no boolean property, so they are matched and written by comparing
                    // Rel with fixed rel strings. Those strings must be identical here, in the
                    // assignments below and in GetFieldDataMap.
                    ExtensionCollection<PhoneNumber> phones = entry.Phonenumbers;
                    if (0 < phones.Count)
                    {
                        index = 0;
                        foreach (PhoneNumber phone in phones)
                        {
                            if ((HOME_PHONE == strFieldID && phone.Home) ||
                                (OTHER_PHONE == strFieldID && phone.Other) ||
                                (WORK_PHONE == strFieldID && phone.Work) ||
                                (MOBILE_PHONE == strFieldID && phone.Rel == "http://schemas.google.com/g/2005#mobile") ||
                                (HOME_FAX == strFieldID && phone.Rel == "http://schemas.google.com/g/2005#home_fax") ||
                                (OTHER_FAX == strFieldID && phone.Rel == "http://schemas.google.com/g/2005#other_fax") ||
                                (WORK_FAX == strFieldID && phone.Rel == "http://schemas.google.com/g/2005#work_fax"))
                                break;
                            else
                                index++;
                        }
                        // index < Count means a phone of this type exists; an empty value removes
                        // it and -2 stops any add or write.
                        if (index < phones.Count)
                        {
                            if (isNull)
                            {
                                phones.RemoveAt(index);
                                index = -2;
                            }
                        }
                    }
                    // Not found then try to add new Phone number
                    if (-1 == index || index == phones.Count)
                    {
                        // No phone of this type: a non-empty value appends one, and an empty value
                        // leaves the list unchanged.
                        if (!isNull)
                            index = phones.Add(new PhoneNumber());
                        else
                            index = -1;
                    }
                    if (0 <= index)
                    {
                        // The number text is stored as given, with no formatting or validation.
                        phones[index].Value = encodedFieldData;

                        if (HOME_PHONE == strFieldID)
                            phones[index].Rel = ContactsRelationships.IsHome;
                        else if (OTHER_PHONE == strFieldID)
                            phones[index].Rel = ContactsRelationships.IsOther;
                        else if (WORK_PHONE == strFieldID)
                            phones[index].Rel = ContactsRelationships.IsWork;
                        else if (MOBILE_PHONE == strFieldID)
                            phones[index].Rel = "http://schemas.google.com/g/2005#mobile";
                        else if (HOME_FAX == strFieldID)
                            phones[index].Rel = "http://schemas.google.com/g/2005#home_fax";
                        else if (OTHER_FAX == strFieldID)
                            phones[index].Rel = "http://schemas.google.com/g/2005#other_fax";
                        else if (WORK_FAX == strFieldID)
                            phones[index].Rel = "http://schemas.google.com/g/2005#work_fax";
                    }
                }
                else if (HOME_ADDRESS == strFieldID || OTHER_ADDRESS == strFieldID || WORK_ADDRESS == strFieldID)
                {
                    int index = -1;
                    // Addresses are matched by comparing Rel with the ContactsRelationships
                    // values, and only their FormattedAddress text is written and read.
                    ExtensionCollection<StructuredPostalAddress> postalAddresses = entry.PostalAddresses;
                    if (0 < postalAddresses.Count)
                    {
                        index = 0;
                        foreach (StructuredPostalAddress postalAddress in postalAddresses)
                        {
                            if ((HOME_ADDRESS == strFieldID && postalAddress.Rel == ContactsRelationships.IsHome) ||
                                (OTHER_ADDRESS == strFieldID && postalAddress.Rel == ContactsRelationships.IsOther) ||
                                (WORK_ADDRESS == strFieldID && postalAddress.Rel == ContactsRelationships.IsWork))
                                break;
                            index++;
                        }
                        if (index < postalAddresses.Count)
                        {
                            if (isNull)
                            {
                                postalAddresses.RemoveAt(index);
                                index = -2;
                            }
                        } 
                    }
                    // Example: with only a work address and HomeAddress "1 Main St", the search
                    // ends at Count 1, so a new address is appended at index 1 and then given the
                    // home rel.
                    if (-1 == index || index == postalAddresses.Count)
                    {
                        if (!isNull)
                            index = postalAddresses.Add(new StructuredPostalAddress());
                        else
                            index = -1;
                    }
                    if (0 <= index)
                    {
                        // Only the formatted text is set, so an address created here has no
                        // structured parts filled in by this method.
                        postalAddresses[index].FormattedAddress = encodedFieldData;

                        if (HOME_ADDRESS == strFieldID)
                            postalAddresses[index].Rel = ContactsRelationships.IsHome;
                        else if (OTHER_ADDRESS == strFieldID)
                            postalAddresses[index].Rel = ContactsRelationships.IsOther;
                        else if (WORK_ADDRESS == strFieldID)
                            postalAddresses[index].Rel = ContactsRelationships.IsWork;
                    } 
                }
                else if (HOME_WEBSITE == strFieldID || OTHER_WEBSITE == strFieldID || WORK_WEBSITE == strFieldID)
                {
                    int index = -1;
                    // Websites are matched by the plain REL_ strings, and a new website is given
                    // the same string, so writes and later reads find the same element.
                    ExtensionCollection<Website> webSites = entry.Websites;
                    if (0 < webSites.Count)
                    {
                        index = 0;
                        foreach (Website webSite in webSites)
                        {
                            if ((HOME_WEBSITE == strFieldID && REL_HOME == webSite.Rel) ||
                                (OTHER_WEBSITE == strFieldID && REL_OTHER == webSite.Rel) ||
                                (WORK_WEBSITE == strFieldID && REL_WORK == webSite.Rel))
                                break;
                            index++;
                        }
                        if (index < webSites.Count)
                        {
                            if (isNull)
                            {
                                webSites.RemoveAt(index);
                                index = -2;
                            }
                        }
                    }
                    // Same add rule as the other lists: -1 or Count with a non-empty value appends
                    // a website, and -2 after a removal skips this step.
                    if (-1 == index || index == webSites.Count)
                    {
                        if (!isNull)
                            index = webSites.Add(new Website());
                        else
                            index = -1;
                    }
                    if (0 <= index)
                    {
                        // Href takes the value text unchanged.
                        webSites[index].Href = encodedFieldData;

                        if (HOME_WEBSITE == strFieldID)
                            webSites[index].Rel = REL_HOME;
                        else if (OTHER_WEBSITE == strFieldID)
                            webSites[index].Rel = REL_OTHER;
                        else if (WORK_WEBSITE == strFieldID)
                            webSites[index].Rel = REL_WORK;
                    }
            
                }
                else if (IM_ADDRESS == strFieldID || IM_ADDRESS2 == strFieldID || IM_ADDRESS3 == strFieldID)
                {
                    int index = -1;
                    // IM slots are picked by position, not by searching. A slot beyond the current
                    // count leaves index at -1, so a non-empty value is appended at the end. For
                    // example, with one IM present, setting IMAddress3 appends it as the second
                    // entry.
                    ExtensionCollection<IMAddress> ims = entry.IMs;
                    if (0 < ims.Count)
                    {
                        // IMAddress always maps to slot 0 when any IM exists. Slots 1 and 2 need
                        // at least two and three IMs respectively.
                        if (IM_ADDRESS == strFieldID)
                            index = 0;
                        else if (IM_ADDRESS2 == strFieldID && 2 <= ims.Count)
                            index = 1;
                        else if (IM_ADDRESS3 == strFieldID && 3 <= ims.Count)
                            index = 2;

                        if (0 <= index)
                        {
                            if (isNull)
                            {
                                // Removing a slot shifts the later IMs down one position, so what
                                // was IMAddress2 becomes IMAddress.
                                ims.RemoveAt(index);
                                index = -2;
                            }
                        }
                    }
                    // An empty value for a missing slot adds nothing, and -2 after a removal also
                    // skips the add.
                    if (-1 == index && !isNull)
                        index = ims.Add(new IMAddress());

                    if (0 <= index)
                    {
                        ims[index].Address = encodedFieldData;
                        // Each IM written here gets the other rel, since the slots are positional
                        // rather than typed.
                        ims[index].Rel = ContactsRelationships.IsOther;
                    }
                }
                // Reached for any ID, including unknown ones, as long as no step threw.
                fResult = true;
            }
            catch (Exception ex)
            {
                // Logs the field ID and value; fResult stays false.
                Add2ParameterError("GoogleContactArchive.SetStringField", strFieldID, encodedFieldData, ex);
            }
            return fResult;
        }

        /// <summary>
        /// Only Birthday is a date field. Any other ID returns false without touching the entry.
        /// </summary>
        public override bool SetDateField(string strFieldID, DateTime dtFieldData)
        {
            bool fResult = false;
            if (BIRTHDAY == strFieldID)
            {
                // There is no try here, so a failed cast throws to the caller.
                global::Google.GData.Contacts.ContactEntry entry = (global::Google.GData.Contacts.ContactEntry)EditEntry;
                // Stored as a date-only string, e.g. 1990-03-07 14:30 becomes "1990-03-07". The
                // time of day is dropped.
                entry.Birthday = dtFieldData.Date.ToString("yyyy-MM-dd");
                fResult = true;
            }
            return fResult;
        }

        /// <summary>
        /// Declares the contact fields in a fixed order. Each field has a localized label from
        /// ContactStrings, its ID, its type and a numeric code passed to FieldInfo.
        /// </summary>
        protected override List<FieldInfo> GetFields()
        {
            List<FieldInfo> retVal = new List<FieldInfo>();
            // Numbers the 27 fields from 1 to 27 in the order they are added below.
            int iCount = 1;
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_NAME_PREFIX), NAME_PREFIX, FieldType.String, 1073742127, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_TITLE), ORG_TITLE, FieldType.String, 1073742132, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_COMPANY), ORG_NAME, FieldType.String, 1073742133, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_WORK_EMAIL), WORK_EMAIL, FieldType.String, 1073742147, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_HOME_EMAIL), HOME_EMAIL, FieldType.String, 1073742161, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_OTHER_EMAIL), OTHER_EMAIL, FieldType.String, 1073742192, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_WORK_PHONE), WORK_PHONE, FieldType.String, 1073742143, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_HOME_PHONE), HOME_PHONE, FieldType.String, 1073742157, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_OTHER_PHONE), OTHER_PHONE, FieldType.String, 1073742188, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_MOBILE_PHONE), MOBILE_PHONE, FieldType.String, 1073742163, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_WORK_FAX), WORK_FAX, FieldType.String, 1073742145, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_HOME_FAX), HOME_FAX, FieldType.String, 1073742159, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_OTHER_FAX), OTHER_FAX, FieldType.String, 1073742190, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_HOME_ADDRESS), HOME_ADDRESS, FieldType.String, 1073742156, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_WORK_ADDRESS), WORK_ADDRESS, FieldType.String, 1073742142, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_OTHER_ADDRESS), OTHER_ADDRESS, FieldType.String, 1073742187, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_HOME_WEB), HOME_WEBSITE, FieldType.String, 1073742165, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_OTHER_WEB), OTHER_WEBSITE, FieldType.String, 1073742193, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_WORK_WEB), WORK_WEBSITE, FieldType.String, 1073742164, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_IM_ADDRESS), IM_ADDRESS, FieldType.String, 1073742205, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_IM_ADDRESS2), IM_ADDRESS2, FieldType.String, 1073742206, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_IM_ADDRESS3), IM_ADDRESS3, FieldType.String, 1073742209, iCount++));
            // Birthday is the only Date field and pairs with SetDateField. The rest are strings
            // written through SetStringField.
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_BIRTHDAY), BIRTHDAY, FieldType.Date, 349, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_NOTES), CONTENT, FieldType.String, 1073741845, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_FIRST_NAME), FIRST_NAME, FieldType.String, 1073742125, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_MIDDLE_NAME), MIDDLE_NAME, FieldType.String, 1073742170, iCount++));
            retVal.Add(new FieldInfo(GetResourceString((uint)ContactStrings.IDS_CONTACT_LAST_NAME), LAST_NAME, FieldType.String, 1073742126, iCount++)); 
            return retVal;
        }

        /// <summary>
        /// Fills fieldDataMap from one contact entry for every field in m_fields. It returns false
        /// without touching the map when the entry, the map or the entry's Name is null.
        /// LoadEntries also skips entries without a Name.
        /// </summary>
        protected override bool GetFieldDataMap(global::Google.GData.Client.AtomEntry entry, FieldDataMap fieldDataMap)
        {
            bool fResult = false;
            if (null != entry && null != fieldDataMap && null != ((global::Google.GData.Contacts.ContactEntry)entry).Name)
            {
                // The ID is used only in the error log below.
                string id = getId(entry);
                global::Google.GData.Contacts.ContactEntry contactEntry = (global::Google.GData.Contacts.ContactEntry)entry;
                // The map is cleared first. If a later step throws, the fields added before it
                // stay in the map and the method returns false.
                fieldDataMap.Clear();
                try
                {
                    // The map gets one entry per handled field, in m_fields order, even when the
                    // value is null.
                    foreach (FieldInfo field in m_fields)
                    {
                        FieldData dataField = null;
                        if (NAME_PREFIX == field.ID)
                            dataField = new FieldData(field, contactEntry.Name.NamePrefix);
                        else if (FIRST_NAME == field.ID)
                            dataField = new FieldData(field, contactEntry.Name.GivenName);
                        else if (LAST_NAME == field.ID)
                            dataField = new FieldData(field, contactEntry.Name.FamilyName);
                        else if (MIDDLE_NAME == field.ID)
                            dataField = new FieldData(field, contactEntry.Name.AdditonalName);
                        else if (BIRTHDAY == field.ID)
                        {
                            // TryParse leaves dt at DateTime.MinValue when the birthday is missing
                            // or cannot be parsed, so such a contact reports that minimum date
                            // rather than no value.
                            DateTime dt;
                            DateTime.TryParse(contactEntry.Birthday, out dt);
                            dataField = new FieldData(field, dt.Date);
                        }
                        else if (CONTENT == field.ID)
                            dataField = new FieldData(field, contactEntry.Content.Content);
                        else if (ORG_TITLE == field.ID || ORG_NAME == field.ID)
                        {
                            // Reads the first organization only, the same one SetStringField
                            // writes. With no organization, the field is still added with a null
                            // value.
                            ExtensionCollection<Organization> organizations = contactEntry.Organizations;
                            string value = null;
                            if (null != organizations && 0 < organizations.Count)
                            {
                                if (ORG_TITLE == field.ID)
                                    value = organizations[0].Title;
                                else if (ORG_NAME == field.ID)
                                    value = organizations[0].Name;
                            }
                            dataField = new FieldData(field, value);
                        }
                        else if (HOME_EMAIL == field.ID || OTHER_EMAIL == field.ID ||
                            WORK_EMAIL == field.ID)
                        {
                            // The first email with the wanted rel is returned. A missing type
                            // gives null, but the field is still added.
                            ExtensionCollection<EMail> emails = contactEntry.Emails;
                            string value = null;
                            if (null != emails && 0 < emails.Count)
                            {
                                foreach (EMail email in emails)
                                {
                                    if ((email.Home && HOME_EMAIL == field.ID) ||
                                        (email.Other && OTHER_EMAIL == field.ID) ||
                                        (email.Work && WORK_EMAIL == field.ID))
                                    {
                                        value = email.Address;
                                        break;
                                    }
                                }
                            }
                            dataField = new FieldData(field, value);
                        }
                        else if (HOME_PHONE == field.ID || OTHER_PHONE == field.ID ||
                            WORK_PHONE == field.ID || MOBILE_PHONE == field.ID ||
                            HOME_FAX == field.ID || OTHER_FAX == field.ID ||
                            WORK_FAX == field.ID)
                        {
                            // Phones use the same matching rules as SetStringField, boolean
                            // properties for home, other and work, and Rel strings for mobile and
                            // fax. The first match wins.
                            ExtensionCollection<PhoneNumber> phones = contactEntry.Phonenumbers;
                            string value = null;
                            if (null != phones && 0 < phones.Count)
                            {
                                foreach (PhoneNumber phone in phones)
                                {
                                    if ((phone.Home && HOME_PHONE == field.ID) ||
                                        (phone.Other && OTHER_PHONE == field.ID) ||
                                        (phone.Work && WORK_PHONE == field.ID) ||
                                        ((phone.Rel == "http://schemas.google.com/g/2005#mobile" && MOBILE_PHONE == field.ID)) ||
                                        ((phone.Rel == "http://schemas.google.com/g/2005#home_fax" && HOME_FAX == field.ID)) ||
                                        ((phone.Rel == "http://schemas.google.com/g/2005#other_fax" && OTHER_FAX == field.ID)) ||
                                        ((phone.Rel == "http://schemas.google.com/g/2005#work_fax" && WORK_FAX == field.ID)))
                                    {
                                        value = phone.Value;
                                        break;
                                    }
                                }
                            }
                            dataField = new FieldData(field, value);
                        }
                        else if (HOME_ADDRESS == field.ID || OTHER_ADDRESS == field.ID || WORK_ADDRESS == field.ID)
                        {
                            // The first address whose Rel matches is read, and only its formatted
                            // text is returned.
                            ExtensionCollection<StructuredPostalAddress> postalAddresses = contactEntry.PostalAddresses;
                            string value = null;
                            if (null != postalAddresses && 0 < postalAddresses.Count)
                            {
                                foreach (StructuredPostalAddress postalAddress in postalAddresses)
                                {
                                    if (postalAddress.Rel == ContactsRelationships.IsHome && HOME_ADDRESS == field.ID ||
                                        postalAddress.Rel == ContactsRelationships.IsOther && OTHER_ADDRESS == field.ID ||
                                        postalAddress.Rel == ContactsRelationships.IsWork && WORK_ADDRESS == field.ID)
                                    {
                                        value = postalAddress.FormattedAddress;
                                        break;
                                    }
                                }
                            }
                            dataField = new FieldData(field, value); 
                        }
                        else if (HOME_WEBSITE == field.ID || OTHER_WEBSITE == field.ID ||
                            WORK_WEBSITE == field.ID)
                        {
                            // Websites are matched by the same plain REL_ strings SetStringField
                            // writes.
                            ExtensionCollection<Website> webSites = contactEntry.Websites;
                            string value = null;
                            if (null != webSites && 0 < webSites.Count)
                            {
                                foreach (Website webSite in webSites)
                                {
                                    if (REL_HOME == webSite.Rel && HOME_WEBSITE == field.ID ||
                                        REL_OTHER == webSite.Rel && OTHER_WEBSITE == field.ID ||
                                        REL_WORK == webSite.Rel && WORK_WEBSITE == field.ID)
                                    {
                                        value = webSite.Href;
                                        break;
                                    }
                                }
                            }
                            dataField = new FieldData(field, value);
                        }
                        else if (IM_ADDRESS == field.ID || IM_ADDRESS2 == field.ID || IM_ADDRESS3 == field.ID)
                        {
                            // A slot past the end of the list yields null; with two IMs,
                            // IMAddress3 is null.
                            ExtensionCollection<IMAddress> ims = contactEntry.IMs;
                            string value = null;
                            int iCount = -1;
                            if (null != ims && 0 < ims.Count)
                            {
                                if (IM_ADDRESS == field.ID)
                                    iCount = 0;
                                else if (IM_ADDRESS2 == field.ID && 2 <= ims.Count)
                                    iCount = 1;
                                else if (IM_ADDRESS3 == field.ID && 3 <= ims.Count)
                                    iCount = 2;
                            }
                            // iCount stays -1 when the list is empty or too short, so no index
                            // outside the list is read.
                            if (0 <= iCount)
                                value = ims[iCount].Address;
                            dataField = new FieldData(field, value);
                        }
                        // dataField stays null only for a field ID that no branch handles, and
                        // such fields are left out of the map.
                        if (null != dataField)
                            fieldDataMap.Add(field.ID, dataField);
                    }
                    fResult = true;
                }
                catch (Exception ex)
                {
                    // Logs the entry ID; fields added before the failure remain in the map.
                    Add1ParameterError("GoogleContactArchive.GetFieldDataMap", id, ex);
                }
            }
            return fResult;
        }

        /// <summary>
        /// Creates GoogleService and returns one data source for the account's default contacts
        /// feed. It returns null when the username is empty, the query throws, or the query returns
        /// no feed. LoadEntries queries the service set here, so this method must run before it.
        /// </summary>
        protected override List<DataSource> GetDataSources()
        {
            List<DataSource> result = null;

            string strApplicationName = "iAnywhere-gContactSampleApp-001";
            ContactsQuery googleQuery = new ContactsQuery(ContactsQuery.CreateContactsUri("default"));
            // GoogleService is replaced on every call, before the username check.
            GoogleService = new ContactsService(strApplicationName);
            // An empty username is reported as an authorization sync error, and no query is sent.
            if (0 < m_username.Length)
                GoogleService.setUserCredentials(m_username, m_password);
            else
            {
                ErrorHandler.SetSyncError((uint)ErrorCode.SPC_E_AUTHRATION, "Username is not correct.", "GoogleContactArchive.cs", 645, 1);
                return result;
            }
            try
            {
                // A failed query is both logged and reported as a generic sync error, and null is
                // returned.
                ContactsFeed myContactsFeed = GoogleService.Query(googleQuery) as ContactsFeed;
                if (null != myContactsFeed && 0 <= myContactsFeed.Entries.Count)
                {
                    result = new List<DataSource>();
                    // The data source keeps the query URI so that LoadEntries queries the same
                    // feed.
                    result.Add(new ContactDataSource(myContactsFeed.Id.Uri.Content, myContactsFeed.Title.Text, googleQuery.Uri.ToString()));
                }
            }
            catch (Exception ex)
            {
                AddGenericError("GoogleContactArchive.GetDataSources", ex);
                ErrorHandler.SetSyncError((uint)ErrorCode.SPC_E_GENERIC_APP_ERR, ex.Message, "GoogleContactArchive.cs", 661, 1);
                return null;
            }
            return result;
        }

        /// <summary>
        /// Adds each entry that has a Name from the selected source to Entries, following NextChunk
        /// links page by page. The loop ends at a page with no next link or with no entries.
        /// Exceptions from the queries are not caught here.
        /// </summary>
        protected override void LoadEntries(DataSource selectedDataSource)
        {
            ContactsQuery query = new ContactsQuery();
            query.Uri = new Uri(selectedDataSource.GetURIString());
            ContactsFeed feed = GoogleService.Query(query) as ContactsFeed;
            while (null != feed && 0 < feed.Entries.Count)
            {
                foreach (global::Google.GData.Contacts.ContactEntry entry in feed.Entries)
                {
                    // Entries without a Name are skipped, matching GetFieldDataMap, which rejects
                    // them.
                    if (null != entry.Name)
                        Entries.Add(entry);
                }
                // NextChunk holds the URI of the following page; without it, setting feed to null
                // ends the loop.
                if (null != feed.NextChunk)
                {
                    query.Uri = new Uri(feed.NextChunk);
                    feed = GoogleService.Query(query) as ContactsFeed; 
                } 
                else
                    feed = null;
            }
        }

        /// <summary>
        /// A new contact gets an empty Name so that the name branches of SetStringField and the
        /// Name check in GetFieldDataMap work on it.
        /// </summary>
        protected override AtomEntry NewEntry()
        {
            global::Google.GData.Contacts.ContactEntry entry = new global::Google.GData.Contacts.ContactEntry();
            entry.Name = new global::Google.GData.Extensions.Name();
            return entry;
        }

        /// <summary>
        /// Data source that carries the feed URI which LoadEntries queries.
        /// </summary>
        protected class ContactDataSource : DataSource
        {
            private string uriString;

            /// <summary>
            /// The URI string is kept as given and returned unchanged by GetURIString.
            /// </summary>
            public ContactDataSource(string id, string displayName, string uriString)
                : base(id, displayName, true)
            {
                this.uriString = uriString;
            }

            public override string GetURIString()
            {
                return uriString;
            }

        }

        /// <summary>
        /// Resource string IDs for the field labels, numbered upward from 5050 in declaration
        /// order, so IDS_CONTACT_NAME_PREFIX is 5051 and IDS_CONTACT_LAST_NAME is 5079. Inserting
        /// or reordering members shifts every later value and so changes the label
        /// GetResourceString returns for those fields.
        /// </summary>
        protected enum ContactStrings
        {
            IDS_CONTACT_FULL_NAME = 5050,
            // Name
            IDS_CONTACT_NAME_PREFIX,
            IDS_CONTACT_GIVEN_NAME,
            IDS_CONTACT_FAMILY_NAME,
            IDS_CONTACT_TITLE,
            // Orginization
            IDS_CONTACT_COMPANY,
            // Email Address
            IDS_CONTACT_WORK_EMAIL,
            IDS_CONTACT_HOME_EMAIL,
            IDS_CONTACT_OTHER_EMAIL,
            // Phone Number
            IDS_CONTACT_WORK_PHONE,
            IDS_CONTACT_HOME_PHONE,
            IDS_CONTACT_OTHER_PHONE,
            IDS_CONTACT_MOBILE_PHONE,
            IDS_CONTACT_WORK_FAX,
            IDS_CONTACT_HOME_FAX,
            IDS_CONTACT_OTHER_FAX,
            // Postal Address
            IDS_CONTACT_HOME_ADDRESS,
            IDS_CONTACT_WORK_ADDRESS,
            IDS_CONTACT_OTHER_ADDRESS,
            // WebSites
            IDS_CONTACT_HOME_WEB,
            IDS_CONTACT_WORK_WEB,
            IDS_CONTACT_OTHER_WEB,
            // IM
            IDS_CONTACT_IM_ADDRESS,
            IDS_CONTACT_IM_ADDRESS2,
            IDS_CONTACT_IM_ADDRESS3,
            // Misc
            IDS_CONTACT_BIRTHDAY,
            IDS_CONTACT_NOTES,
            // Google
            IDS_CONTACT_FIRST_NAME,
            IDS_CONTACT_MIDDLE_NAME,
            IDS_CONTACT_LAST_NAME,
        }
    }
}

/*
 * Copies data between the program's own item records (AppointmentParam, ContactParam,
 * DistListParam, MailParam, NoteParam, TaskParam) and Outlook's COM object model. For each item
 * kind, a Create method copies a record onto a new Outlook item, saves it, writes Outlook-assigned
 * values such as EntryID back into the record and returns the entry ID. Get and list methods look
 * items up by entry ID or walk a folder, then copy them back into new records or hand out the live
 * COM objects. A shared object reached through Instance owns the Outlook application and MAPI
 * namespace. Folder shortcuts and lookups always go through that shared object, while the Create
 * methods use the calling object's own application field. DateTime.MinValue marks an unset date in
 * a record and OutlookMinDate marks one in Outlook; the copy code translates between the two field
 * by field, and the static converters at the end translate the enums.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using Microsoft.Office.Interop.Outlook;

using System.Collections;

using ALBELOR.Model.Service;

namespace ALBELOR.MSOutlook
{
    /// <summary>
    /// Summary description for OutlookConnector.
    /// </summary>
    public class OutlookConnector : IDisposable
    {

        /// <summary>
        /// Created lazily by Instance through the private constructor, which never calls Logon.
        /// DisposeInstance disposes it but does not clear this field, so Instance keeps returning
        /// that same disposed object afterwards.
        /// </summary>
        private static OutlookConnector _Instance;
        /// <summary>
        /// Outlook application object of this particular connector. The Create methods call
        /// CreateItem on this field directly, whereas the Application and Namespace properties read
        /// the shared Instance instead.
        /// </summary>
        private Application _OApplication;
        /// <summary> (MAPI!) Namespace Service </summary>
        private NameSpace _ONamespace;

        /// <summary>
        /// Set at construction when at least one process named outlook is already running. When it
        /// is true, Dispose releases neither COM object and only writes its debug line.
        /// </summary>
        private bool _OutlookWasOpen;

        /// <summary>
        /// Returns the shared instance's application, not this object's field. Reading it when no
        /// shared instance exists yet first runs the private constructor, which creates a new
        /// Outlook application object.
        /// </summary>
        public Application Application
        {
            get
            {
                return Instance._OApplication;
            }
        }
        /// <summary>
        /// Resolves through Instance, like Application. As a result, every folder property and
        /// every GetItemFromID lookup in this class uses the shared instance's MAPI namespace and
        /// its logon state, even when called on a connector built with the public constructor.
        /// </summary>
        public NameSpace Namespace
        {
            get
            {
                return Instance._ONamespace;
            }
        }

        /// <summary> Microsoft Outlook Calendar folder </summary>
        public MAPIFolder Calendar
        {
            // Nothing caches the folder, so every read of this or the other folder properties
            // calls GetDefaultFolder again. This is the default folder for the appointment
            // overloads that take no folder argument.
            get
            {
                return Namespace.GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
            }
        }
        /// <summary> Microsoft Outlook Contacts folder </summary>
        public MAPIFolder Contacts
        {
            // Default folder for contact lookups and also for distribution list lookups, so both
            // item kinds are searched in the store of the same folder.
            get
            {
                return Namespace.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
            }
        }
        /// <summary> Microsoft Outlook Drafts folder </summary>
        public MAPIFolder Drafts
        {
            get
            {
                return Namespace.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);
            }
        }
        /// <summary> Microsoft Outlook Inbox folder </summary>
        public MAPIFolder Inbox
        {
            get
            {
                // Default folder for the _Inbox variants of GetMailItem, GetMailParam and
                // GetMailList.
                return Namespace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            }
        }
        /// <summary> Microsoft Outlook Notes folder </summary>
        public MAPIFolder Notes
        {
            get
            {
                // Default folder for the note overloads that take no folder argument.
                return Namespace.GetDefaultFolder(OlDefaultFolders.olFolderNotes);
            }
        }
        /// <summary> Microsoft Outlook Outbox folder </summary>
        public MAPIFolder Outbox
        {
            get
            {
                // Default folder for the _Outbox variants of the mail lookups and lists.
                return Namespace.GetDefaultFolder(OlDefaultFolders.olFolderOutbox);
            }
        }
        /// <summary> Microsoft Outlook Sent Items folder </summary>
        public MAPIFolder SentMail
        {
            get
            {
                // Default folder for the _SentMail variants of the mail lookups and lists.
                return Namespace.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
            }
        }
        /// <summary> Microsoft Outlook TaskItems folder </summary>
        public MAPIFolder Tasks
        {
            get
            {
                // Default folder for the task overloads that take no folder argument.
                return Namespace.GetDefaultFolder(OlDefaultFolders.olFolderTasks);
            }
        }

        /// <summary> DateTime "zero" value for Microsoft Outlook </summary>
        public DateTime OutlookMinDate
        {
            get
            {
                // Dates read from Outlook are compared with this value to tell an unset Outlook
                // date from a real one. A date equal to it is not copied into a record, so the
                // record keeps its own default for that field. A new DateTime is built on every
                // read, but it compares equal each time.
                return new DateTime(4501, 1, 1);
            }
        }

        /// <summary> Instance of OutlookConnector </summary>
        public static OutlookConnector Instance
        {
            get
            {
                // The shared object is created only on first access, through the private
                // constructor. That constructor creates the application and namespace but never
                // calls Logon on the namespace.
                if (_Instance == null) _Instance = new OutlookConnector();
                return _Instance;
            }
        }

        /// <summary> Dispose this plug-in instance </summary>
        public static void DisposeInstance()
        {
            // Disposes the object but leaves _Instance set. A later Instance read therefore
            // returns the disposed object instead of building a new one.
            if (_Instance != null) _Instance.Dispose();
        }

        #region Initializing...

        /// <summary>
        /// Builds a separate connector that logs on with the given profile. Its Create methods use
        /// the application created here, but its folder properties and all entry-ID lookups still
        /// go through the shared Instance.
        /// </summary>
        public OutlookConnector(string profile, string password, bool showDialog, bool newSession)
        {
            // The running-process check comes before the application object is created, so an
            // Outlook process started by the creation below is not counted as already open.
            Process[] processes = Process.GetProcessesByName("outlook");
            //   Client has MS Outlook open and maybe open wants to use,
            //   so it is not allowed to close it afterwards
            if (processes.Length != 0) _OutlookWasOpen = true;
            // Any exception from creating the application, getting the namespace or logging on
            // propagates out of the constructor, so no connector is returned.
            _OApplication = new Microsoft.Office.Interop.Outlook.ApplicationClass();
            _ONamespace = _OApplication.GetNamespace("MAPI");
            // The profile, password and both flags are passed to Logon unchanged. showDialog lets
            // Outlook show its profile prompt, and newSession asks for a new session instead of
            // reusing the current one.
            _ONamespace.Logon(profile, password, showDialog, newSession);
        }
        /// <summary>
        /// Used only by Instance. It runs the same running-process check and namespace setup as the
        /// public constructor but skips Logon.
        /// </summary>
        private OutlookConnector()
        {
            Process[] processes = Process.GetProcessesByName("outlook");
            //   Client has MS Outlook open and maybe open wants to use,
            //   so it is not allowed to close it afterwards
            if (processes.Length != 0) _OutlookWasOpen = true;
            _OApplication = new Microsoft.Office.Interop.Outlook.ApplicationClass();
            _ONamespace = _OApplication.GetNamespace("MAPI");
        }
        /// <summary>
        /// The finalizer calls Dispose, and Dispose calls GC.SuppressFinalize. An object that was
        /// disposed explicitly is therefore not finalized a second time.
        /// </summary>
        ~OutlookConnector() { Dispose(); }

        #endregion

        #region IDisposable Members

        /// <summary> Close Microsoft Outlook Application </summary>
        public void Dispose()
        {
            // Release happens only when Outlook was not running before this connector was built.
            // Otherwise both fields stay set and the COM references are left to the runtime.
            if (!_OutlookWasOpen)
            {
                // The namespace is released before the application it was obtained from. A null
                // field is skipped.
                if (_ONamespace != null) Marshal.ReleaseComObject(_ONamespace);
                if (_OApplication != null) Marshal.ReleaseComObject(_OApplication);
            }

            Debug.WriteLine("DISPOSE OutlookConnector");
            // Reached on every path, including the one where the COM objects were kept, so the
            // finalizer is suppressed in both cases.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region AppointmentItem

        /// <summary>
        /// Returns null when appointmentParam is null or CreateItem yields null. Otherwise it fills
        /// the new item field by field, adds attachments, saves it and returns its EntryID. The
        /// caller's record is modified as a side effect, because the Outlook-assigned values are
        /// copied back into it after Save.
        /// </summary>
        public string CreateAppointmentItem(AppointmentParam appointmentParam)
        {
            string entryID = null;
            if (appointmentParam != null)
            {
                AppointmentItem appointmentItem = (AppointmentItem)
                    _OApplication.CreateItem(OlItemType.olAppointmentItem);
                if (appointmentItem == null) return entryID;
                appointmentItem.Subject = appointmentParam.Subject;
                appointmentItem.Body = appointmentParam.Body;
                // DateTime.MinValue marks an unset record date. Such a Start or End is not
                // written, so the new item keeps the start and end Outlook gave it on creation.
                if (appointmentParam.Start != DateTime.MinValue)
                    appointmentItem.Start = appointmentParam.Start;
                if (appointmentParam.End != DateTime.MinValue)
                    appointmentItem.End = appointmentParam.End;
                // A value of zero or less is not written. For example, 0 leaves Outlook's default
                // reminder lead time, while 15 sets the reminder to 15 minutes before the start.
                if (appointmentParam.ReminderMinutesBeforeStart > 0)
                    appointmentItem.ReminderMinutesBeforeStart = appointmentParam.ReminderMinutesBeforeStart;
                appointmentItem.AllDayEvent = appointmentParam.AllDayEvent;
                appointmentItem.BillingInformation = appointmentParam.BillingInformation;
                // Record enums are turned into Outlook enums by the overloaded static converters
                // below. A value a converter does not list falls to that converter's default case.
                appointmentItem.BusyStatus = BusyStatus(appointmentParam.BusyStatus);
                appointmentItem.Categories = appointmentParam.Categories;
                appointmentItem.ConferenceServerAllowExternal = appointmentParam.ConferenceServerAllowExternal;
                appointmentItem.ConferenceServerPassword = appointmentParam.ConferenceServerPassword;
                appointmentItem.Importance = Importance(appointmentParam.Importance);
                appointmentItem.IsOnlineMeeting = appointmentParam.IsOnlineMeeting;
                // The recurrence pattern is configured on the still unsaved item, so it is stored
                // by the Save below. If IsRecurring is true but RecurringPattern is null, the
                // helper returns without changing anything.
                if (appointmentParam.IsRecurring)
                {
                    RecurringPatternParam recurrenceParam = appointmentParam.RecurringPattern;
                    RecurrencePattern recurrenceItem = appointmentItem.GetRecurrencePattern();
                    RecurringPatternParam_To_RecurrencePatternItem(recurrenceParam, recurrenceItem);
                }
                appointmentItem.Location = appointmentParam.Location;
                appointmentItem.MeetingStatus = MeetingStatus(appointmentParam.MeetingStatus);
                appointmentItem.Mileage = appointmentParam.Mileage;
                appointmentItem.NetMeetingAutoStart = appointmentParam.NetMeetingAutoStart;
                appointmentItem.NetMeetingDocPathName = appointmentParam.NetMeetingDocPathName;
                appointmentItem.NetMeetingOrganizerAlias = appointmentParam.NetMeetingOrganizerAlias;
                appointmentItem.NetMeetingServer = appointmentParam.NetMeetingServer;
                appointmentItem.NetMeetingType = NetMeetingType(appointmentParam.NetMeetingType);
                appointmentItem.NetShowURL = appointmentParam.NetShowURL;
                appointmentItem.NoAging = appointmentParam.NoAging;
                appointmentItem.OptionalAttendees = appointmentParam.OptionalAttendees;
                // An unset ReplyTime (DateTime.MinValue) is skipped, so Outlook keeps its own
                // value for the field.
                if (appointmentParam.ReplyTime != DateTime.MinValue)
                    appointmentItem.ReplyTime = appointmentParam.ReplyTime;
                appointmentItem.RequiredAttendees = appointmentParam.RequiredAttendees;
                appointmentItem.Resources = appointmentParam.Resources;
                appointmentItem.ResponseRequested = appointmentParam.ResponseRequested;
                appointmentItem.Sensitivity = Sensitivity(appointmentParam.Sensitivity);
                appointmentItem.UnRead = appointmentParam.UnRead;

                // AttachmentList must not be null. Entries with a null or empty FileName are
                // skipped; every other file is added with the converted attachment type, its
                // display name and 1 as the position argument.
                foreach (AttachmentParam attachmentParam in appointmentParam.AttachmentList)
                {
                    if (attachmentParam.FileName == null || attachmentParam.FileName == string.Empty)
                        continue;
                    string source = attachmentParam.FileName;
                    OlAttachmentType olAttachmentType = AttachmentType(attachmentParam.Type);
                    string displayName = attachmentParam.DisplayName;
                    appointmentItem.Attachments.Add(source, olAttachmentType, 1, displayName);
                }

                // Save has to run before the read-back below, because an item gets its EntryID and
                // creation time only once it is stored.
                appointmentItem.Save();

                // These values are copied into the caller's record so that it matches the stored
                // item. The same entry ID is also returned.
                appointmentParam.CreationTime = appointmentItem.CreationTime;
                appointmentParam.EntryID = appointmentItem.EntryID;
                appointmentParam.LastModificationTime = appointmentItem.LastModificationTime;
                appointmentParam.MessageClass = appointmentItem.MessageClass;
                appointmentParam.OutlookInternalVersion = appointmentItem.OutlookInternalVersion;
                appointmentParam.OutlookVersion = appointmentItem.OutlookVersion;
                appointmentParam.Saved = appointmentItem.Saved;
                appointmentParam.Size = appointmentItem.Size;

                entryID = appointmentItem.EntryID;
            }
            return entryID;
        }
        /// <summary>
        /// Looks in the store of the default Calendar folder. Only the folder's StoreID is used, so
        /// any appointment with this entry ID in that store is found, not only those inside
        /// Calendar.
        /// </summary>
        public AppointmentItem GetAppointmentItem(string entryID)
        {
            return GetAppointmentItem(entryID, Calendar);
        }
        /// <summary>
        /// mapiFolder must not be null, because its StoreID is read before any check.
        /// </summary>
        public AppointmentItem GetAppointmentItem(string entryID, MAPIFolder mapiFolder)
        {
            return GetAppointmentItem(entryID, mapiFolder.StoreID);
        }
        /// <summary>
        /// Returns null in three cases: BaseService.IsNull reports the ID or the store, the lookup
        /// returns null, or the item is not an AppointmentItem, since the as cast then yields null.
        /// </summary>
        private AppointmentItem GetAppointmentItem(string entryID, object entryIdStore)
        {
            if (BaseService.IsNull(entryID) || BaseService.IsNull(entryIdStore)) return null;
            object genericObject = Namespace.GetItemFromID(entryID, entryIdStore);
            if (genericObject == null) return null;
            AppointmentItem appointmentItem = genericObject as AppointmentItem;
            return appointmentItem;
        }
        public AppointmentParam GetAppointmentParam(string entryID)
        {
            return GetAppointmentParam(entryID, Calendar);
        }
        public AppointmentParam GetAppointmentParam(string entryID, MAPIFolder mapiFolder)
        {
            return GetAppointmentParam(entryID, mapiFolder.StoreID);
        }
        /// <summary>
        /// Chains the lookup and the conversion. A missing or wrong-type item gives null, because
        /// the conversion returns null for a null item.
        /// </summary>
        private AppointmentParam GetAppointmentParam(string entryID, object entryIdStore)
        {
            AppointmentItem appointmentItem = GetAppointmentItem(entryID, entryIdStore);
            return AppointmentItem_To_AppointmentParam(appointmentItem);
        }
        /// <summary>
        /// Lists the default Calendar folder. original true returns live AppointmentItem COM
        /// objects; false returns detached AppointmentParam copies.
        /// </summary>
        public ArrayList GetAppointmentList(bool original)
        {
            return GetAppointmentList(Calendar, original);
        }
        /// <summary>
        /// Returns an empty list for a null folder. The ArrayList holds either COM items or records
        /// depending on original, never a mix.
        /// </summary>
        public ArrayList GetAppointmentList(MAPIFolder mapiFolder, bool original)
        {
            ArrayList al = new ArrayList();
            if (mapiFolder == null) return al;
            int count = mapiFolder.Items.Count;
            // Each element is tested with as, so entries in the folder that are not
            // AppointmentItem drop out without an error.
            foreach (object o in mapiFolder.Items)
            {
                // try standard cast
                AppointmentItem appointmentItem = o as AppointmentItem;

                if (appointmentItem == null) continue;
                else if (original) al.Add(appointmentItem);
                else
                {
                    // The conversion returns null only for a null item, which cannot reach this
                    // point. In practice every appointment therefore adds one record.
                    AppointmentParam appointmentParam = AppointmentItem_To_AppointmentParam(appointmentItem);
                    if (appointmentParam != null) al.Add(appointmentParam);
                }
            }
            return al;
        }
        /// <summary>
        /// Builds a new record from a live appointment. It reverses the copy in
        /// CreateAppointmentItem and also reads Outlook-only values such as Organizer,
        /// RecurrenceState and ResponseStatus, which the create path never writes.
        /// </summary>
        private AppointmentParam AppointmentItem_To_AppointmentParam(AppointmentItem appointmentItem)
        {
            if (appointmentItem == null) return null;
            AppointmentParam appointmentParam = new AppointmentParam();

            appointmentParam.Body = appointmentItem.Body;
            appointmentParam.CreationTime = appointmentItem.CreationTime;
            appointmentParam.EntryID = appointmentItem.EntryID;
            appointmentParam.LastModificationTime = appointmentItem.LastModificationTime;
            appointmentParam.MessageClass = appointmentItem.MessageClass;
            appointmentParam.OutlookInternalVersion = appointmentItem.OutlookInternalVersion;
            appointmentParam.OutlookVersion = appointmentItem.OutlookVersion;
            appointmentParam.Size = appointmentItem.Size;
            appointmentParam.Saved = appointmentItem.Saved;

            appointmentParam.Subject = appointmentItem.Subject;
            // Outlook reports an unset date as OutlookMinDate. Such a Start, End or ReplyTime is
            // not copied, so the record keeps its own default for it.
            if (appointmentItem.Start != OutlookMinDate) appointmentParam.Start = appointmentItem.Start;
            if (appointmentItem.End != OutlookMinDate) appointmentParam.End = appointmentItem.End;
            appointmentParam.ReminderMinutesBeforeStart = appointmentItem.ReminderMinutesBeforeStart;
            appointmentParam.AllDayEvent = appointmentItem.AllDayEvent;
            appointmentParam.BillingInformation = appointmentItem.BillingInformation;
            appointmentParam.BusyStatus = BusyStatus(appointmentItem.BusyStatus);
            appointmentParam.Categories = appointmentItem.Categories;
            appointmentParam.ConferenceServerAllowExternal = appointmentItem.ConferenceServerAllowExternal;
            appointmentParam.ConferenceServerPassword = appointmentItem.ConferenceServerPassword;
            appointmentParam.Importance = Importance(appointmentItem.Importance);
            appointmentParam.IsOnlineMeeting = appointmentItem.IsOnlineMeeting;
            // The new record is passed as the parent of the pattern. RecurringPattern can still
            // end up null when the pattern's start date equals OutlookMinDate. IsRecurring on the
            // record is not assigned in this method.
            if (appointmentItem.IsRecurring)
            {
                RecurringPatternParam recurrenceParams = RecurrencePatternItem_To_RecurringPatternParam(
                        appointmentParam, appointmentItem.GetRecurrencePattern());
                appointmentParam.RecurringPattern = recurrenceParams;
            }
            appointmentParam.Location = appointmentItem.Location;
            appointmentParam.MeetingStatus = MeetingStatus(appointmentItem.MeetingStatus);
            appointmentParam.Mileage = appointmentItem.Mileage;
            appointmentParam.NetMeetingAutoStart = appointmentItem.NetMeetingAutoStart;
            appointmentParam.NetMeetingDocPathName = appointmentItem.NetMeetingDocPathName;
            appointmentParam.NetMeetingOrganizerAlias = appointmentItem.NetMeetingOrganizerAlias;
            appointmentParam.NetMeetingServer = appointmentItem.NetMeetingServer;
            appointmentParam.NetMeetingType = NetMeetingType(appointmentItem.NetMeetingType);
            appointmentParam.NetShowURL = appointmentItem.NetShowURL;
            appointmentParam.NoAging = appointmentItem.NoAging;
            appointmentParam.OptionalAttendees = appointmentItem.OptionalAttendees;
            appointmentParam.Organizer = appointmentItem.Organizer;
            appointmentParam.RecurrenceState = RecurrenceState(appointmentItem.RecurrenceState);
            if (appointmentItem.ReplyTime != OutlookMinDate) appointmentParam.ReplyTime = appointmentItem.ReplyTime;
            appointmentParam.RequiredAttendees = appointmentItem.RequiredAttendees;
            appointmentParam.Resources = appointmentItem.Resources;
            appointmentParam.ResponseRequested = appointmentItem.ResponseRequested;
            appointmentParam.ResponseStatus = ResponseStatus(appointmentItem.ResponseStatus);
            appointmentParam.Sensitivity = Sensitivity(appointmentItem.Sensitivity);
            appointmentParam.UnRead = appointmentItem.UnRead;

            // The item's attachments are appended to the AttachmentList of the freshly built
            // record, so that list must exist on a new AppointmentParam.
            AttachmentItems_To_AttachmentParams(appointmentItem.Attachments, appointmentParam);

            return appointmentParam;
        }

        #endregion

        #region ContactItem

        /// <summary>
        /// Follows the same flow as CreateAppointmentItem: fill, attach, Save, read back, return
        /// EntryID. A null record or a null created item gives null.
        /// </summary>
        public string CreateContactItem(ContactParam contactParam)
        {
            string entryID = null;
            if (contactParam != null)
            {
                ContactItem contactItem = (ContactItem)
                    _OApplication.CreateItem(OlItemType.olContactItem);
                if (contactItem == null) return entryID;
                contactItem.Body = contactParam.Body;
                contactItem.Subject = contactParam.Subject;
                // Record value None, and any value the converter does not list, becomes olNone.
                contactItem.SelectedMailingAddress = MailingAddress(contactParam.SelectedMailingAddress);
                contactItem.Account = contactParam.Account;
                // An unset Anniversary or Birthday (DateTime.MinValue) is not written, so Outlook
                // keeps its empty date for it.
                if (contactParam.Anniversary != DateTime.MinValue)
                    contactItem.Anniversary = contactParam.Anniversary;
                contactItem.AssistantName = contactParam.AssistantName;
                contactItem.AssistantTelephoneNumber = contactParam.AssistantTelephoneNumber;
                contactItem.BillingInformation = contactParam.BillingInformation;
                if (contactParam.Birthday != DateTime.MinValue)
                    contactItem.Birthday = contactParam.Birthday;
                // BusinessAddress, HomeAddress, OtherAddress and Email1 to Email3 are dereferenced
                // without checks, so each of these nested objects must be non-null on the record.
                contactItem.BusinessAddress = contactParam.BusinessAddress.Address;
                contactItem.BusinessAddressCity = contactParam.BusinessAddress.City;
                contactItem.BusinessAddressCountry = contactParam.BusinessAddress.Country;
                contactItem.BusinessFaxNumber = contactParam.BusinessAddress.FaxNumber;
                contactItem.BusinessHomePage = contactParam.BusinessAddress.HomePage;
                contactItem.BusinessAddressPostalCode = contactParam.BusinessAddress.PostalCode;
                contactItem.BusinessAddressPostOfficeBox = contactParam.BusinessAddress.PostOfficeBox;
                contactItem.BusinessAddressState = contactParam.BusinessAddress.State;
                contactItem.BusinessAddressStreet = contactParam.BusinessAddress.Street;
                contactItem.BusinessTelephoneNumber = contactParam.BusinessAddress.TelephoneNumber;
                contactItem.Business2TelephoneNumber = contactParam.BusinessAddress.TelephoneNumber2;
                contactItem.CallbackTelephoneNumber = contactParam.CallbackTelephoneNumber;
                contactItem.CarTelephoneNumber = contactParam.CarTelephoneNumber;
                contactItem.Categories = contactParam.Categories;
                contactItem.Children = contactParam.Children;
                contactItem.Companies = contactParam.Companies;
                contactItem.CompanyMainTelephoneNumber = contactParam.CompanyMainTelephoneNumber;
                contactItem.CompanyName = contactParam.CompanyName;
                contactItem.ComputerNetworkName = contactParam.ComputerNetworkName;
                contactItem.CustomerID = contactParam.CustomerID;
                contactItem.Department = contactParam.Department;
                // Only the address and the address type are written for each e-mail slot. The
                // display name and entry ID that the conversion reads back are set by Outlook.
                contactItem.Email1Address = contactParam.Email1.Address;
                contactItem.Email1AddressType = contactParam.Email1.AddressType;
                contactItem.Email2Address = contactParam.Email2.Address;
                contactItem.Email2AddressType = contactParam.Email2.AddressType;
                contactItem.Email3Address = contactParam.Email3.Address;
                contactItem.Email3AddressType = contactParam.Email3.AddressType;
                contactItem.FileAs = contactParam.FileAs;
                contactItem.FirstName = contactParam.FirstName;
                contactItem.FTPSite = contactParam.FTPSite;
                contactItem.Gender = Gender(contactParam.Gender);
                contactItem.GovernmentIDNumber = contactParam.GovernmentIDNumber;
                contactItem.Hobby = contactParam.Hobby;
                contactItem.HomeAddress = contactParam.HomeAddress.Address;
                contactItem.HomeAddressCity = contactParam.HomeAddress.City;
                contactItem.HomeAddressCountry = contactParam.HomeAddress.Country;
                contactItem.HomeFaxNumber = contactParam.HomeAddress.FaxNumber;
                // The home address's HomePage goes to PersonalHomePage, while
                // BusinessAddress.HomePage goes to BusinessHomePage.
                contactItem.PersonalHomePage = contactParam.HomeAddress.HomePage;
                contactItem.HomeAddressPostalCode = contactParam.HomeAddress.PostalCode;
                contactItem.HomeAddressPostOfficeBox = contactParam.HomeAddress.PostOfficeBox;
                contactItem.HomeAddressState = contactParam.HomeAddress.State;
                contactItem.HomeAddressStreet = contactParam.HomeAddress.Street;
                contactItem.HomeTelephoneNumber = contactParam.HomeAddress.TelephoneNumber;
                contactItem.Home2TelephoneNumber = contactParam.HomeAddress.TelephoneNumber2;
                contactItem.Importance = Importance(contactParam.Importance);
                contactItem.Initials = contactParam.Initials;
                contactItem.InternetFreeBusyAddress = contactParam.InternetFreeBusyAddress;
                contactItem.ISDNNumber = contactParam.ISDNNumber;
                contactItem.JobTitle = contactParam.JobTitle;
                contactItem.Journal = contactParam.Journal;
                contactItem.Language = contactParam.Language;
                contactItem.LastName = contactParam.LastName;
                contactItem.ManagerName = contactParam.ManagerName;
                contactItem.MiddleName = contactParam.MiddleName;
                contactItem.Mileage = contactParam.Mileage;
                contactItem.MobileTelephoneNumber = contactParam.MobileTelephoneNumber;
                contactItem.NetMeetingAlias = contactParam.NetMeetingAlias;
                contactItem.NetMeetingServer = contactParam.NetMeetingServer;
                contactItem.NickName = contactParam.NickName;
                contactItem.NoAging = contactParam.NoAging;
                contactItem.OfficeLocation = contactParam.OfficeLocation;
                contactItem.OrganizationalIDNumber = contactParam.OrganizationalIDNumber;
                // For OtherAddress no home page and no second telephone number are written, and
                // the conversion reads none back either.
                contactItem.OtherAddress = contactParam.OtherAddress.Address;
                contactItem.OtherAddressCity = contactParam.OtherAddress.City;
                contactItem.OtherAddressCountry = contactParam.OtherAddress.Country;
                contactItem.OtherFaxNumber = contactParam.OtherAddress.FaxNumber;
                contactItem.OtherAddressPostalCode = contactParam.OtherAddress.PostalCode;
                contactItem.OtherAddressPostOfficeBox = contactParam.OtherAddress.PostOfficeBox;
                contactItem.OtherAddressState = contactParam.OtherAddress.State;
                contactItem.OtherAddressStreet = contactParam.OtherAddress.Street;
                contactItem.OtherTelephoneNumber = contactParam.OtherAddress.TelephoneNumber;
                contactItem.PagerNumber = contactParam.PagerNumber;
                contactItem.PrimaryTelephoneNumber = contactParam.PrimaryTelephoneNumber;
                contactItem.Profession = contactParam.Profession;
                contactItem.RadioTelephoneNumber = contactParam.RadioTelephoneNumber;
                contactItem.ReferredBy = contactParam.ReferredBy;
                contactItem.Sensitivity = Sensitivity(contactParam.Sensitivity);
                contactItem.Spouse = contactParam.Spouse;
                contactItem.Suffix = contactParam.Suffix;
                contactItem.TelexNumber = contactParam.TelexNumber;
                contactItem.Title = contactParam.Title;
                contactItem.TTYTDDTelephoneNumber = contactParam.TTYTDDTelephoneNumber;
                contactItem.UnRead = contactParam.UnRead;
                contactItem.User1 = contactParam.User1;
                contactItem.User2 = contactParam.User2;
                contactItem.User3 = contactParam.User3;
                contactItem.User4 = contactParam.User4;
                contactItem.UserCertificate = contactParam.UserCertificate;
                contactItem.WebPage = contactParam.WebPage;
                contactItem.YomiCompanyName = contactParam.YomiCompanyName;
                contactItem.YomiFirstName = contactParam.YomiFirstName;
                contactItem.YomiLastName = contactParam.YomiLastName;

                // Same attachment rule as for appointments: AttachmentList must not be null, and
                // entries without a file name are skipped.
                foreach (AttachmentParam attachmentParam in contactParam.AttachmentList)
                {
                    if (attachmentParam.FileName == null || attachmentParam.FileName == string.Empty)
                        continue;
                    string source = attachmentParam.FileName;
                    OlAttachmentType olAttachmentType = AttachmentType(attachmentParam.Type);
                    string displayName = attachmentParam.DisplayName;
                    contactItem.Attachments.Add(source, olAttachmentType, 1, displayName);
                }

                // Saved before the read-back so that EntryID and the timestamps exist when they
                // are copied.
                contactItem.Save();

                contactParam.CreationTime = contactItem.CreationTime;
                contactParam.EntryID = contactItem.EntryID;
                contactParam.LastModificationTime = contactItem.LastModificationTime;
                contactParam.MessageClass = contactItem.MessageClass;
                contactParam.OutlookInternalVersion = contactItem.OutlookInternalVersion;
                contactParam.OutlookVersion = contactItem.OutlookVersion;
                contactParam.Saved = contactItem.Saved;
                contactParam.Size = contactItem.Size;

                entryID = contactItem.EntryID;
            }
            return entryID;
        }
        /// <summary>
        /// Distribution lists share this default folder, but the as cast in the private overload
        /// returns null for them.
        /// </summary>
        public ContactItem GetContactItem(string entryID)
        {
            return GetContactItem(entryID, Contacts);
        }
        public ContactItem GetContactItem(string entryID, MAPIFolder mapiFolder)
        {
            return GetContactItem(entryID, mapiFolder.StoreID);
        }
        /// <summary>
        /// Returns null when BaseService.IsNull reports either argument, when the lookup returns
        /// nothing, or when the item is not a ContactItem.
        /// </summary>
        private ContactItem GetContactItem(string entryID, object entryIdStore)
        {
            if (BaseService.IsNull(entryID) || BaseService.IsNull(entryIdStore)) return null;
            object genericObject = Namespace.GetItemFromID(entryID, entryIdStore);
            if (genericObject == null) return null;
            ContactItem contactItem = genericObject as ContactItem;
            return contactItem;
        }
        public ContactParam GetContactParam(string entryID)
        {
            return GetContactParam(entryID, Contacts);
        }
        public ContactParam GetContactParam(string entryID, MAPIFolder mapiFolder)
        {
            return GetContactParam(entryID, mapiFolder.StoreID);
        }
        /// <summary>
        /// A missing or wrong-type item gives null through the conversion's null check.
        /// </summary>
        private ContactParam GetContactParam(string entryID, object entryIdStore)
        {
            ContactItem contactItem = GetContactItem(entryID, entryIdStore);
            return ContactItem_To_ContactParam(contactItem);
        }
        public ArrayList GetContactList(bool original)
        {
            return GetContactList(Contacts, original);
        }
        /// <summary>
        /// Distribution lists in the same folder fail the as cast and are left out; GetDistListList
        /// returns those.
        /// </summary>
        public ArrayList GetContactList(MAPIFolder mapiFolder, bool original)
        {
            ArrayList al = new ArrayList();
            if (mapiFolder == null) return al;
            int count = mapiFolder.Items.Count;
            foreach (object o in mapiFolder.Items)
            {
                ContactItem contactItem = o as ContactItem;
                if (contactItem == null) continue;
                else if (original) al.Add(contactItem);
                else
                {
                    ContactParam contactParam = ContactItem_To_ContactParam(contactItem);
                    if (contactParam != null) al.Add(contactParam);
                }
            }
            return al;
        }
        /// <summary>
        /// Copies every field the create path writes, plus Outlook-derived values such as FullName
        /// and each e-mail slot's DisplayName and EntryID.
        /// </summary>
        private ContactParam ContactItem_To_ContactParam(ContactItem contactItem)
        {
            if (contactItem == null) return null;
            ContactParam contactParam = new ContactParam();

            contactParam.Body = contactItem.Body;
            contactParam.CreationTime = contactItem.CreationTime;
            contactParam.EntryID = contactItem.EntryID;
            contactParam.LastModificationTime = contactItem.LastModificationTime;
            contactParam.MessageClass = contactItem.MessageClass;
            contactParam.OutlookInternalVersion = contactItem.OutlookInternalVersion;
            contactParam.OutlookVersion = contactItem.OutlookVersion;
            contactParam.Size = contactItem.Size;
            contactParam.Saved = contactItem.Saved;
            contactParam.Subject = contactItem.Subject;

            contactParam.SelectedMailingAddress = MailingAddress(contactItem.SelectedMailingAddress);
            contactParam.Account = contactItem.Account;
            // Anniversary and Birthday are copied only when they differ from OutlookMinDate, so an
            // empty Outlook date leaves the record's default in place.
            if (contactItem.Anniversary != OutlookMinDate) contactParam.Anniversary = contactItem.Anniversary;
            contactParam.AssistantName = contactItem.AssistantName;
            contactParam.AssistantTelephoneNumber = contactItem.AssistantTelephoneNumber;
            contactParam.BillingInformation = contactItem.BillingInformation;
            if (contactItem.Birthday != OutlookMinDate) contactParam.Birthday = contactItem.Birthday;
            // Writes into the nested address and e-mail objects of a freshly built ContactParam.
            // These objects must already exist on a new record for the assignments to succeed.
            contactParam.BusinessAddress.Address = contactItem.BusinessAddress;
            contactParam.BusinessAddress.City = contactItem.BusinessAddressCity;
            contactParam.BusinessAddress.Country = contactItem.BusinessAddressCountry;
            contactParam.BusinessAddress.FaxNumber = contactItem.BusinessFaxNumber;
            contactParam.BusinessAddress.HomePage = contactItem.BusinessHomePage;
            contactParam.BusinessAddress.PostalCode = contactItem.BusinessAddressPostalCode;
            contactParam.BusinessAddress.PostOfficeBox = contactItem.BusinessAddressPostOfficeBox;
            contactParam.BusinessAddress.State = contactItem.BusinessAddressState;
            contactParam.BusinessAddress.Street = contactItem.BusinessAddressStreet;
            contactParam.BusinessAddress.TelephoneNumber = contactItem.BusinessTelephoneNumber;
            contactParam.BusinessAddress.TelephoneNumber2 = contactItem.Business2TelephoneNumber;
            contactParam.CallbackTelephoneNumber = contactItem.CallbackTelephoneNumber;
            contactParam.CarTelephoneNumber = contactItem.CarTelephoneNumber;
            contactParam.Categories = contactItem.Categories;
            contactParam.Children = contactItem.Children;
            contactParam.Companies = contactItem.Companies;
            contactParam.CompanyMainTelephoneNumber = contactItem.CompanyMainTelephoneNumber;
            contactParam.CompanyName = contactItem.CompanyName;
            contactParam.ComputerNetworkName = contactItem.ComputerNetworkName;
            contactParam.CustomerID = contactItem.CustomerID;
            contactParam.Department = contactItem.Department;
            contactParam.Email1.Address = contactItem.Email1Address;
            contactParam.Email1.AddressType = contactItem.Email1AddressType;
            contactParam.Email1.DisplayName = contactItem.Email1DisplayName;
            contactParam.Email1.EntryID = contactItem.Email1EntryID;
            contactParam.Email2.Address = contactItem.Email2Address;
            contactParam.Email2.AddressType = contactItem.Email2AddressType;
            contactParam.Email2.DisplayName = contactItem.Email2DisplayName;
            contactParam.Email2.EntryID = contactItem.Email2EntryID;
            contactParam.Email3.Address = contactItem.Email3Address;
            contactParam.Email3.AddressType = contactItem.Email3AddressType;
            contactParam.Email3.DisplayName = contactItem.Email3DisplayName;
            contactParam.Email3.EntryID = contactItem.Email3EntryID;
            contactParam.FileAs = contactItem.FileAs;
            contactParam.FirstName = contactItem.FirstName;
            contactParam.FTPSite = contactItem.FTPSite;
            contactParam.FullName = contactItem.FullName;
            contactParam.Gender = Gender(contactItem.Gender);
            contactParam.GovernmentIDNumber = contactItem.GovernmentIDNumber;
            contactParam.Hobby = contactItem.Hobby;
            contactParam.HomeAddress.Address = contactItem.HomeAddress;
            contactParam.HomeAddress.City = contactItem.HomeAddressCity;
            contactParam.HomeAddress.Country = contactItem.HomeAddressCountry;
            contactParam.HomeAddress.FaxNumber = contactItem.HomeFaxNumber;
            contactParam.HomeAddress.HomePage = contactItem.PersonalHomePage;
            contactParam.HomeAddress.PostalCode = contactItem.HomeAddressPostalCode;
            contactParam.HomeAddress.PostOfficeBox = contactItem.HomeAddressPostOfficeBox;
            contactParam.HomeAddress.State = contactItem.HomeAddressState;
            contactParam.HomeAddress.Street = contactItem.HomeAddressStreet;
            contactParam.HomeAddress.TelephoneNumber = contactItem.HomeTelephoneNumber;
            contactParam.HomeAddress.TelephoneNumber2 = contactItem.Home2TelephoneNumber;
            contactParam.Importance = Importance(contactItem.Importance);
            contactParam.Initials = contactItem.Initials;
            contactParam.InternetFreeBusyAddress = contactItem.InternetFreeBusyAddress;
            contactParam.ISDNNumber = contactItem.ISDNNumber;
            contactParam.JobTitle = contactItem.JobTitle;
            contactParam.Journal = contactItem.Journal;
            contactParam.Language = contactItem.Language;
            contactParam.LastName = contactItem.LastName;
            contactParam.ManagerName = contactItem.ManagerName;
            contactParam.MiddleName = contactItem.MiddleName;
            contactParam.Mileage = contactItem.Mileage;
            contactParam.MobileTelephoneNumber = contactItem.MobileTelephoneNumber;
            contactParam.NetMeetingAlias = contactItem.NetMeetingAlias;
            contactParam.NetMeetingServer = contactItem.NetMeetingServer;
            contactParam.NickName = contactItem.NickName;
            contactParam.NoAging = contactItem.NoAging;
            contactParam.OfficeLocation = contactItem.OfficeLocation;
            contactParam.OrganizationalIDNumber = contactItem.OrganizationalIDNumber;
            contactParam.OtherAddress.Address = contactItem.OtherAddress;
            contactParam.OtherAddress.City = contactItem.OtherAddressCity;
            contactParam.OtherAddress.Country = contactItem.OtherAddressCountry;
            contactParam.OtherAddress.FaxNumber = contactItem.OtherFaxNumber;
            contactParam.OtherAddress.PostalCode = contactItem.OtherAddressPostalCode;
            contactParam.OtherAddress.PostOfficeBox = contactItem.OtherAddressPostOfficeBox;
            contactParam.OtherAddress.State = contactItem.OtherAddressState;
            contactParam.OtherAddress.Street = contactItem.OtherAddressStreet;
            contactParam.OtherAddress.TelephoneNumber = contactItem.OtherTelephoneNumber;
            contactParam.PagerNumber = contactItem.PagerNumber;
            contactParam.PrimaryTelephoneNumber = contactItem.PrimaryTelephoneNumber;
            contactParam.Profession = contactItem.Profession;
            contactParam.RadioTelephoneNumber = contactItem.RadioTelephoneNumber;
            contactParam.ReferredBy = contactItem.ReferredBy;
            contactParam.Sensitivity = Sensitivity(contactItem.Sensitivity);
            contactParam.Spouse = contactItem.Spouse;
            contactParam.Suffix = contactItem.Suffix;
            contactParam.TelexNumber = contactItem.TelexNumber;
            contactParam.Title = contactItem.Title;
            contactParam.TTYTDDTelephoneNumber = contactItem.TTYTDDTelephoneNumber;
            contactParam.UnRead = contactItem.UnRead;
            contactParam.User1 = contactItem.User1;
            contactParam.User2 = contactItem.User2;
            contactParam.User3 = contactItem.User3;
            contactParam.User4 = contactItem.User4;
            contactParam.UserCertificate = contactItem.UserCertificate;
            contactParam.WebPage = contactItem.WebPage;
            contactParam.YomiCompanyName = contactItem.YomiCompanyName;
            contactParam.YomiFirstName = contactItem.YomiFirstName;
            contactParam.YomiLastName = contactItem.YomiLastName;

            AttachmentItems_To_AttachmentParams(contactItem.Attachments, contactParam);

            return contactParam;
        }

        #endregion

        #region DistListItem

        /// <summary>
        /// Creates a distribution list. Each member address is resolved through a temporary mail
        /// item, and after Save the member records are refreshed from the list as stored. The entry
        /// ID is returned, or null for a null record or a null created item.
        /// </summary>
        public string CreateDistListItem(DistListParam distlistParam)
        {
            string entryID = null;
            if (distlistParam != null)
            {
                DistListItem distlistItem = (DistListItem)
                   _OApplication.CreateItem(OlItemType.olDistributionListItem);
                if (distlistItem == null) return entryID;
                distlistItem.Body = distlistParam.Body;
                distlistItem.Subject = distlistParam.Subject;
                distlistItem.BillingInformation = distlistParam.BillingInformation;
                distlistItem.Categories = distlistParam.Categories;
                distlistItem.Companies = distlistParam.Companies;
                distlistItem.DLName = distlistParam.DLName;
                distlistItem.Importance = Importance(distlistParam.Importance);

                // MemberList must not be null. With zero members, no temporary mail item is
                // created and the list is saved empty.
                if (distlistParam.MemberList.Count > 0)
                {
                    // A throwaway MailItem supplies a Recipients collection, because AddMembers
                    // takes a Recipients collection rather than plain address strings.
                    MailItem eaimailItem = (MailItem)_OApplication.CreateItem(OlItemType.olMailItem);
                    foreach (RecipientParam recipientParam in distlistParam.MemberList)
                    {
                        // Null entries in MemberList are skipped here and again in the matching
                        // loop after Save.
                        if (recipientParam == null) continue;
                        Microsoft.Office.Interop.Outlook.Recipient recipient
                            = eaimailItem.Recipients.Add(recipientParam.Address);
                        // Resolve asks Outlook to match the address against its address lists. Its
                        // result is not checked, so EntryID and Name are copied into the caller's
                        // member record whether or not the match succeeded.
                        recipient.Resolve();
                        recipientParam.EntryID = recipient.EntryID;
                        recipientParam.Name = recipient.Name;
                    }
                    // All collected recipients are added to the list in one call before the helper
                    // item is removed.
                    distlistItem.AddMembers(eaimailItem.Recipients);

                    // The helper mail item is not saved anywhere in this method and is deleted
                    // once its recipients have been handed over.
                    eaimailItem.Delete();
                }

                distlistItem.Mileage = distlistParam.Mileage;
                distlistItem.NoAging = distlistParam.NoAging;
                distlistItem.Sensitivity = Sensitivity(distlistParam.Sensitivity);
                distlistItem.UnRead = distlistParam.UnRead;

                foreach (AttachmentParam attachmentParam in distlistParam.AttachmentList)
                {
                    if (attachmentParam.FileName == null
                        || attachmentParam.FileName == string.Empty) continue;
                    string source = attachmentParam.FileName;
                    OlAttachmentType olAttachmentType = AttachmentType(attachmentParam.Type);
                    string displayName = attachmentParam.DisplayName;
                    distlistItem.Attachments.Add(source, olAttachmentType, 1, displayName);
                }

                // Saved before the members are read back, so the comparison below sees the list as
                // Outlook stored it.
                distlistItem.Save();

                // Members are read back with 1-based indexes from 1 to MemberCount inclusive; a
                // null member is skipped.
                int count = distlistItem.MemberCount;
                int memberCount;
                for (memberCount = 1; memberCount <= count; memberCount++)
                {
                    Microsoft.Office.Interop.Outlook.Recipient recipient = distlistItem.GetMember(memberCount);
                    if (recipient == null) continue;
                    // Each stored member is matched to the records by a case-insensitive
                    // comparison of addresses. For example, two spellings that differ only in
                    // letter case match, and the record then takes the stored spelling, entry ID
                    // and name. Every record with a matching address is updated, so duplicate
                    // entries all receive the same values.
                    foreach (RecipientParam recipientParam in distlistParam.MemberList)
                    {
                        if (recipientParam == null) continue;
                        if (string.Compare(recipientParam.Address, recipient.Address, true) == 0)
                        {
                            recipientParam.Address = recipient.Address;
                            recipientParam.EntryID = recipient.EntryID;
                            recipientParam.Name = recipient.Name;
                        }
                    }
                }

                distlistParam.CreationTime = distlistItem.CreationTime;
                distlistParam.EntryID = distlistItem.EntryID;
                distlistParam.LastModificationTime = distlistItem.LastModificationTime;
                distlistParam.MessageClass = distlistItem.MessageClass;
                distlistParam.OutlookInternalVersion = distlistItem.OutlookInternalVersion;
                distlistParam.OutlookVersion = distlistItem.OutlookVersion;
                distlistParam.Saved = distlistItem.Saved;
                distlistParam.Size = distlistItem.Size;

                entryID = distlistItem.EntryID;
            }
            return entryID;
        }
        /// <summary>
        /// Looks in the store of the default Contacts folder, the same default the contact lookups
        /// use.
        /// </summary>
        public DistListItem GetDistListItem(string entryID)
        {
            return GetDistListItem(entryID, Contacts);
        }
        public DistListItem GetDistListItem(string entryID, MAPIFolder mapiFolder)
        {
            return GetDistListItem(entryID, mapiFolder.StoreID);
        }
        /// <summary>
        /// Returns null when BaseService.IsNull reports either argument, when the lookup returns
        /// nothing, or when the item is not a DistListItem.
        /// </summary>
        private DistListItem GetDistListItem(string entryID, object entryIdStore)
        {
            if (BaseService.IsNull(entryID) || BaseService.IsNull(entryIdStore)) return null;
            object genericObject = Namespace.GetItemFromID(entryID, entryIdStore);
            if (genericObject == null) return null;
            DistListItem distlistItem = genericObject as DistListItem;
            return distlistItem;
        }
        public DistListParam GetDistListParam(string entryID)
        {
            return GetDistListParam(entryID, Contacts);
        }
        public DistListParam GetDistListParam(string entryID, MAPIFolder mapiFolder)
        {
            return GetDistListParam(entryID, mapiFolder.StoreID);
        }
        /// <summary>
        /// A missing or wrong-type item gives null through the conversion's null check.
        /// </summary>
        private DistListParam GetDistListParam(string entryID, object entryIdStore)
        {
            DistListItem distlistItem = GetDistListItem(entryID, entryIdStore);
            return DistListItem_To_DistListParam(distlistItem);
        }
        public ArrayList GetDistListList(bool original)
        {
            return GetDistListList(Contacts, original);
        }
        /// <summary>
        /// Only DistListItem entries are kept, so contacts in the same folder drop out; original
        /// chooses live items or records as in the other list methods.
        /// </summary>
        public ArrayList GetDistListList(MAPIFolder mapiFolder, bool original)
        {
            ArrayList al = new ArrayList();
            if (mapiFolder == null) return al;
            int count = mapiFolder.Items.Count;
            foreach (object o in mapiFolder.Items)
            {
                DistListItem distlistItem = o as DistListItem;
                if (distlistItem == null) continue;
                else if (original) al.Add(distlistItem);
                else
                {
                    DistListParam distlistParam = DistListItem_To_DistListParam(distlistItem);
                    if (distlistParam != null) al.Add(distlistParam);
                }
            }
            return al;
        }
        /// <summary>
        /// Builds a record from a stored list. Members are rebuilt with 1-based GetMember calls,
        /// and attachments are copied through the shared helper.
        /// </summary>
        private DistListParam DistListItem_To_DistListParam(DistListItem distlistItem)
        {
            if (distlistItem == null) return null;
            DistListParam distlistParam = new DistListParam();

            distlistParam.Body = distlistItem.Body;
            distlistParam.CreationTime = distlistItem.CreationTime;
            distlistParam.EntryID = distlistItem.EntryID;
            distlistParam.LastModificationTime = distlistItem.LastModificationTime;
            distlistParam.MessageClass = distlistItem.MessageClass;
            distlistParam.OutlookInternalVersion = distlistItem.OutlookInternalVersion;
            distlistParam.OutlookVersion = distlistItem.OutlookVersion;
            distlistParam.Size = distlistItem.Size;
            distlistParam.Saved = distlistItem.Saved;
            distlistParam.Subject = distlistItem.Subject;

            distlistParam.BillingInformation = distlistItem.BillingInformation;
            distlistParam.Categories = distlistItem.Categories;
            int checksum = distlistItem.CheckSum;
            distlistParam.Companies = distlistItem.Companies;
            distlistParam.DLName = distlistItem.DLName;
            distlistParam.Importance = Importance(distlistItem.Importance);
            int count = distlistItem.MemberCount;
            int memberCount;
            for (memberCount = 1; memberCount <= count; memberCount++)
            {
                Microsoft.Office.Interop.Outlook.Recipient recipient = distlistItem.GetMember(memberCount);
                if (recipient == null) continue;
                // AddMember receives the member's address, and the record it returns then gets the
                // address, entry ID and name from the recipient.
                RecipientParam recipientParam = distlistParam.AddMember(recipient.Address);
                recipientParam.Address = recipient.Address;
                recipientParam.EntryID = recipient.EntryID;
                recipientParam.Name = recipient.Name;
            }
            distlistParam.Mileage = distlistItem.Mileage;
            distlistParam.NoAging = distlistItem.NoAging;
            distlistParam.Sensitivity = Sensitivity(distlistItem.Sensitivity);
            distlistParam.UnRead = distlistItem.UnRead;

            AttachmentItems_To_AttachmentParams(distlistItem.Attachments, distlistParam);

            return distlistParam;
        }

        #endregion

        #region MailItem

        /// <summary>
        /// Saves the mail without sending it. SendMailItem runs the same path with sending switched
        /// on.
        /// </summary>
        public string CreateMailItem(MailParam mailParam)
        {
            return CreateMailItem(mailParam, false);
        }
        /// <summary>
        /// Shared by CreateMailItem and SendMailItem. The item is saved once while empty, then
        /// filled, saved again, read back, optionally sent and read back a second time.
        /// </summary>
        private string CreateMailItem(MailParam mailParam, bool sendmail)
        {
            string entryID = null;
            if (mailParam != null)
            {
                MailItem mailItem = (MailItem)
                    _OApplication.CreateItem(OlItemType.olMailItem);
                if (mailItem == null) return entryID;

                //   need to save the mail item to get a entryID and so an existing
                //   Outlook item - not an empty mail item addressentry listused at send...
                mailItem.Save();
                mailItem.Subject = mailParam.Subject;

                // A StringBuilder built from a null string starts empty, so a null Body or
                // HTMLBody becomes an empty text here.
                StringBuilder body = new StringBuilder(mailParam.Body);
                StringBuilder htmlBody = new StringBuilder(mailParam.HTMLBody);
                // A signature that is null or only whitespace is ignored. Otherwise it is appended
                // after two line breaks to both the plain text and the HTML text.
                if ((mailParam.SignatureText != null) && (mailParam.SignatureText.Trim() != String.Empty))
                {
                    body.Append(Environment.NewLine);
                    body.Append(Environment.NewLine);
                    body.Append(mailParam.SignatureText);

                    htmlBody.Append(Environment.NewLine);
                    htmlBody.Append(Environment.NewLine);
                    htmlBody.Append(mailParam.SignatureText);

                    // Line breaks become <br> in the HTML text only when a signature was appended;
                    // an HTMLBody without a signature keeps its line breaks as given. The CR LF
                    // pair is replaced first: a, CR LF, b gives a<br>b, whereas replacing CR first
                    // would give two <br> tags.
                    htmlBody.Replace("\r\n", "<br>");
                    htmlBody.Replace("\r", "<br>");
                    htmlBody.Replace("\n", "<br>");
                }

                // The plain text assigned here is cleared in both branches below, so the item ends
                // up with an HTML body either way.
                mailItem.Body = body.ToString();
                // A non-null HTMLBody takes precedence: the plain Body text, with or without
                // signature, is then discarded.
                if (mailParam.HTMLBody != null)
                {
                    mailItem.Body = null;
                    mailItem.HTMLBody = htmlBody.ToString();
                }
                else
                {
                    mailItem.Body = null;

                    // Without HTMLBody, the plain text is turned into HTML by replacing each line
                    // break with <br>, CR LF first. For example, Body Hi with signature Bob
                    // becomes Hi<br><br>Bob.
                    body.Replace("\r\n", "<br>");
                    body.Replace("\r", "<br>");
                    body.Replace("\n", "<br>");

                    mailItem.HTMLBody = body.ToString();
                }

                mailItem.To = mailParam.To;
                mailItem.CC = mailParam.CC;
                mailItem.BCC = mailParam.BCC;
                mailItem.BillingInformation = mailParam.BillingInformation;
                mailItem.Categories = mailParam.Categories;
                mailItem.Companies = mailParam.Companies;
                mailItem.Importance = Importance(mailParam.Importance);
                mailItem.UnRead = mailParam.UnRead;

                // AttachmentList must not be null; entries without a file name are skipped, and
                // the others are added without checking that the file exists.
                foreach (AttachmentParam attachmentParam in mailParam.AttachmentList)
                {
                    if (attachmentParam.FileName == null
                        || attachmentParam.FileName == string.Empty) continue;
                    string source = attachmentParam.FileName;
                    OlAttachmentType olAttachmentType = AttachmentType(attachmentParam.Type);
                    string displayName = attachmentParam.DisplayName;
                    mailItem.Attachments.Add(source, olAttachmentType, 1, displayName);
                }
                // The signature file is attached by value only when its path exists on disk. A
                // missing file or a missing path is skipped without error.
                if ((mailParam.SignatureAttachment != null)
                    && (mailParam.SignatureAttachment.FileName != null)
                    && File.Exists(mailParam.SignatureAttachment.FileName))
                {
                    var source = mailParam.SignatureAttachment.FileName;
                    var olAttachmentType = AttachmentType(AttachmentParam.AttachmentType.ByValue);
                    var displayName = mailParam.SignatureAttachment.DisplayName;
                    mailItem.Attachments.Add(source, olAttachmentType, 1, displayName);
                }

                // The second Save stores the filled item, so the read-back below sees the final
                // size and modification time.
                mailItem.Save();

                // Read back before Send, so the record already holds the entry ID and the other
                // values in case they cannot be read from the item after sending.
                MailItemData(mailParam, mailItem);
                if (sendmail) mailItem.Send();

                // Read again after a possible Send. A property that throws now keeps the value
                // from the first read, and the returned entry ID comes from the record rather than
                // from the item.
                MailItemData(mailParam, mailItem);

                entryID = mailParam.EntryID;
            }
            return entryID;
        }

        /// <summary>
        /// Each property is read in its own try block, so one failing read does not stop the
        /// others. Failures are ignored and leave the record's previous value in place.
        /// </summary>
        private void MailItemData(MailParam mailParam, MailItem mailItem)
        {
            try { mailParam.SenderName = mailItem.SenderName; }
            catch { }
            try { mailParam.CreationTime = mailItem.CreationTime; }
            catch { }
            try { mailParam.EntryID = mailItem.EntryID; }
            catch { }
            try { mailParam.LastModificationTime = mailItem.LastModificationTime; }
            catch { }
            try { mailParam.MessageClass = mailItem.MessageClass; }
            catch { }
            try { mailParam.OutlookInternalVersion = mailItem.OutlookInternalVersion; }
            catch { }
            try { mailParam.OutlookVersion = mailItem.OutlookVersion; }
            catch { }
            try { mailParam.Saved = mailItem.Saved; }
            catch { }
            try { mailParam.Size = mailItem.Size; }
            catch { }
        }
        /// <summary>
        /// Saves and then sends. The returned entry ID is whatever MailItemData last managed to
        /// read.
        /// </summary>
        public string SendMailItem(MailParam mailParam)
        {
            return CreateMailItem(mailParam, true);
        }
        /// <summary>
        /// The _Inbox, _Outbox and _SentMail variants differ only in which folder's StoreID they
        /// pass. When those folders share a store, all three find the same items by entry ID.
        /// </summary>
        public MailItem GetMailItem_Inbox(string entryID)
        {
            return GetMailItem(entryID, Inbox);
        }
        public MailItem GetMailItem_Outbox(string entryID)
        {
            return GetMailItem(entryID, Outbox);
        }
        public MailItem GetMailItem_SentMail(string entryID)
        {
            return GetMailItem(entryID, SentMail);
        }
        /// <summary>
        /// mapiFolder must not be null, because its StoreID is read before any check.
        /// </summary>
        public MailItem GetMailItem(string entryID, MAPIFolder mapiFolder)
        {
            return GetMailItem(entryID, mapiFolder.StoreID);
        }
        /// <summary>
        /// Returns null when BaseService.IsNull reports either argument, when the lookup returns
        /// nothing, or when the item is not a MailItem.
        /// </summary>
        private MailItem GetMailItem(string entryID, object entryIdStore)
        {
            if (BaseService.IsNull(entryID) || BaseService.IsNull(entryIdStore)) return null;
            object genericObject = Namespace.GetItemFromID(entryID, entryIdStore);
            if (genericObject == null) return null;
            MailItem mailItem = genericObject as MailItem;
            return mailItem;
        }
        public MailParam GetMailParam_Inbox(string entryID)
        {
            return GetMailParam(entryID, Inbox);
        }
        public MailParam GetMailParam_Outbox(string entryID)
        {
            return GetMailParam(entryID, Outbox);
        }
        public MailParam GetMailParam_SentMail(string entryID)
        {
            return GetMailParam(entryID, SentMail);
        }
        public MailParam GetMailParam(string entryID, MAPIFolder mapiFolder)
        {
            return GetMailParam(entryID, mapiFolder.StoreID);
        }
        /// <summary>
        /// A missing or wrong-type item gives null through the conversion's null check.
        /// </summary>
        private MailParam GetMailParam(string entryID, object entryIdStore)
        {
            MailItem mailItem = GetMailItem(entryID, entryIdStore);
            return MailItem_To_MailParam(mailItem);
        }
        public ArrayList GetMailList_Inbox(bool original)
        {
            return GetMailList(Inbox, original);
        }
        public ArrayList GetMailList_Outbox(bool original)
        {
            return GetMailList(Outbox, original);
        }
        public ArrayList GetMailList_SentMail(bool original)
        {
            return GetMailList(SentMail, original);
        }
        /// <summary>
        /// Only MailItem entries are kept; other kinds of message in the folder fail the as cast
        /// and are skipped. A null folder gives an empty list.
        /// </summary>
        public ArrayList GetMailList(MAPIFolder mapiFolder, bool original)
        {
            ArrayList al = new ArrayList();
            if (mapiFolder == null) return al;
            int count = mapiFolder.Items.Count;
            foreach (object o in mapiFolder.Items)
            {
                MailItem mailItem = o as MailItem;
                if (mailItem == null) continue;
                else if (original) al.Add(mailItem);
                else
                {
                    MailParam mailParam = MailItem_To_MailParam(mailItem);
                    if (mailParam != null) al.Add(mailParam);
                }
            }
            return al;
        }
        /// <summary>
        /// Copies both Body and HTMLBody as Outlook reports them, plus SenderName and the
        /// attachments. SignatureText and SignatureAttachment are not filled on the way back.
        /// </summary>
        private MailParam MailItem_To_MailParam(MailItem mailItem)
        {
            if (mailItem == null) return null;
            MailParam mailParam = new MailParam();

            mailParam.Body = mailItem.Body;
            mailParam.CreationTime = mailItem.CreationTime;
            mailParam.EntryID = mailItem.EntryID;
            mailParam.MessageClass = mailItem.MessageClass;
            mailParam.LastModificationTime = mailItem.LastModificationTime;
            mailParam.OutlookInternalVersion = mailItem.OutlookInternalVersion;
            mailParam.OutlookVersion = mailItem.OutlookVersion;
            mailParam.Size = mailItem.Size;
            mailParam.Saved = mailItem.Saved;
            mailParam.Subject = mailItem.Subject;

            mailParam.BCC = mailItem.BCC;
            mailParam.BillingInformation = mailItem.BillingInformation;
            mailParam.Categories = mailItem.Categories;

            mailParam.CC = mailItem.CC;
            mailParam.Companies = mailItem.Companies;

            mailParam.HTMLBody = mailItem.HTMLBody;

            mailParam.Importance = Importance(mailItem.Importance);

            mailParam.SenderName = mailItem.SenderName;
            mailParam.To = mailItem.To;
            mailParam.UnRead = mailItem.UnRead;

            AttachmentItems_To_AttachmentParams(mailItem.Attachments, mailParam);

            return mailParam;
        }

        #endregion

        #region NoteItem

        /// <summary>
        /// A note is created with only body, color and categories set. It gets no attachments, and
        /// the read-back copies no version fields, unlike the other item kinds.
        /// </summary>
        public string CreateNoteItem(NoteParam noteParam)
        {
            string entryID = null;
            if (noteParam != null)
            {
                NoteItem noteItem = (NoteItem)
                    _OApplication.CreateItem(OlItemType.olNoteItem);
                if (noteItem == null) return entryID;
                noteItem.Body = noteParam.Body;
                // White, and any color the converter does not list, becomes olWhite.
                noteItem.Color = Color(noteParam.Color);
                noteItem.Categories = noteParam.Categories;

                // Saved before the read-back so that EntryID and the timestamps exist.
                noteItem.Save();

                noteParam.CreationTime = noteItem.CreationTime;
                noteParam.EntryID = noteItem.EntryID;
                noteParam.LastModificationTime = noteItem.LastModificationTime;
                noteParam.MessageClass = noteItem.MessageClass;
                noteParam.Saved = noteItem.Saved;
                noteParam.Size = noteItem.Size;

                entryID = noteItem.EntryID;
            }
            return entryID;
        }
        /// <summary>
        /// Looks in the store of the default Notes folder.
        /// </summary>
        public NoteItem GetNoteItem(string entryID)
        {
            return GetNoteItem(entryID, Notes);
        }
        public NoteItem GetNoteItem(string entryID, MAPIFolder mapiFolder)
        {
            return GetNoteItem(entryID, mapiFolder.StoreID);
        }
        /// <summary>
        /// Returns null when BaseService.IsNull reports either argument, when the lookup returns
        /// nothing, or when the item is not a NoteItem.
        /// </summary>
        private NoteItem GetNoteItem(string entryID, object entryIdStore)
        {
            if (BaseService.IsNull(entryID) || BaseService.IsNull(entryIdStore)) return null;
            object genericObject = Namespace.GetItemFromID(entryID, entryIdStore);
            if (genericObject == null) return null;
            NoteItem noteItem = genericObject as NoteItem;
            return noteItem;
        }
        public NoteParam GetNoteParam(string entryID)
        {
            return GetNoteParam(entryID, Notes);
        }
        public NoteParam GetNoteParam(string entryID, MAPIFolder mapiFolder)
        {
            return GetNoteParam(entryID, mapiFolder.StoreID);
        }
        private NoteParam GetNoteParam(string entryID, object entryIdStore)
        {
            NoteItem noteItem = GetNoteItem(entryID, entryIdStore);
            return NoteItem_To_NoteParam(noteItem);
        }
        public ArrayList GetNoteList(bool original)
        {
            return GetNoteList(Notes, original);
        }
        /// <summary>
        /// Only NoteItem entries are kept; a null folder gives an empty list.
        /// </summary>
        public ArrayList GetNoteList(MAPIFolder mapiFolder, bool original)
        {
            ArrayList al = new ArrayList();
            if (mapiFolder == null) return al;
            int count = mapiFolder.Items.Count;
            foreach (object o in mapiFolder.Items)
            {
                NoteItem noteItem = o as NoteItem;
                if (noteItem == null) continue;
                else if (original) al.Add(noteItem);
                else
                {
                    NoteParam taskParam = NoteItem_To_NoteParam(noteItem);
                    if (taskParam != null) al.Add(taskParam);
                }
            }
            return al;
        }
        /// <summary>
        /// Subject comes from Outlook; the create path never writes it.
        /// </summary>
        private NoteParam NoteItem_To_NoteParam(NoteItem noteItem)
        {
            if (noteItem == null) return null;
            NoteParam noteParam = new NoteParam();

            noteParam.Body = noteItem.Body;
            noteParam.CreationTime = noteItem.CreationTime;
            noteParam.EntryID = noteItem.EntryID;
            noteParam.LastModificationTime = noteItem.LastModificationTime;
            noteParam.MessageClass = noteItem.MessageClass;
            noteParam.Size = noteItem.Size;
            noteParam.Saved = noteItem.Saved;
            noteParam.Subject = noteItem.Subject;

            noteParam.Categories = noteItem.Categories;
            noteParam.Color = Color(noteItem.Color);

            return noteParam;
        }

        #endregion

        #region TaskItem

        /// <summary>
        /// Follows the common create pattern. StartDate and DueDate are written unconditionally,
        /// while ReminderTime and DateCompleted are written only when they are not
        /// DateTime.MinValue.
        /// </summary>
        public string CreateTaskItem(TaskParam taskParam)
        {
            string entryID = null;
            if (taskParam != null)
            {
                TaskItem taskItem = (TaskItem)
                    _OApplication.CreateItem(OlItemType.olTaskItem);
                if (taskItem == null) return entryID;
                taskItem.Subject = taskParam.Subject;
                taskItem.Body = taskParam.Body;

                // Written even when unset, so a DateTime.MinValue in the record reaches Outlook
                // unchanged.
                taskItem.StartDate = taskParam.StartDate;
                taskItem.DueDate = taskParam.DueDate;
                if (taskParam.ReminderTime != DateTime.MinValue)
                    taskItem.ReminderTime = taskParam.ReminderTime;
                taskItem.ActualWork = taskParam.ActualWork;
                taskItem.BillingInformation = taskParam.BillingInformation;
                taskItem.CardData = taskParam.CardData;
                taskItem.Categories = taskParam.Categories;
                taskItem.Companies = taskParam.Companies;
                taskItem.ContactNames = taskParam.ContactNames;
                taskItem.Importance = Importance(taskParam.Importance);
                // The recurrence pattern is configured before Save, as for appointments. A null
                // RecurringPattern makes the helper return without changes.
                if (taskParam.IsRecurring)
                {
                    RecurringPatternParam recurrenceParam = taskParam.RecurringPattern;
                    RecurrencePattern recurrenceItem = taskItem.GetRecurrencePattern();
                    RecurringPatternParam_To_RecurrencePatternItem(recurrenceParam, recurrenceItem);
                }
                taskItem.Mileage = taskParam.Mileage;
                taskItem.NoAging = taskParam.NoAging;
                taskItem.Ordinal = taskParam.Ordinal;
                // A null Owner is not written, so the new task keeps the owner Outlook assigned.
                if (taskParam.Owner != null) taskItem.Owner = taskParam.Owner;
                taskItem.Role = taskParam.Role;
                taskItem.SchedulePlusPriority = taskParam.SchedulePlusPriority;
                taskItem.Sensitivity = Sensitivity(taskParam.Sensitivity);
                taskItem.StatusOnCompletionRecipients = taskParam.StatusOnCompletionRecipients;
                taskItem.StatusUpdateRecipients = taskParam.StatusUpdateRecipients;
                taskItem.Status = TaskStatus(taskParam.Status);
                taskItem.PercentComplete = taskParam.PercentComplete;
                if (taskParam.DateCompleted != DateTime.MinValue)
                    taskItem.DateCompleted = taskParam.DateCompleted;
                taskItem.TeamTask = taskParam.TeamTask;
                taskItem.TotalWork = taskParam.TotalWork;
                taskItem.UnRead = taskParam.UnRead;

                // AttachmentList must not be null; entries without a file name are skipped.
                foreach (AttachmentParam attachmentParam in taskParam.AttachmentList)
                {
                    if (attachmentParam.FileName == null
                        || attachmentParam.FileName == string.Empty) continue;
                    string source = attachmentParam.FileName;
                    OlAttachmentType olAttachmentType = AttachmentType(attachmentParam.Type);
                    string displayName = attachmentParam.DisplayName;
                    taskItem.Attachments.Add(source, olAttachmentType, 1, displayName);
                }

                // Saved before the read-back so that EntryID and the timestamps exist.
                taskItem.Save();

                taskParam.CreationTime = taskItem.CreationTime;
                taskParam.EntryID = taskItem.EntryID;
                taskParam.MessageClass = taskItem.MessageClass;
                taskParam.LastModificationTime = taskItem.LastModificationTime;
                taskParam.OutlookInternalVersion = taskItem.OutlookInternalVersion;
                taskParam.OutlookVersion = taskItem.OutlookVersion;
                taskParam.Saved = taskItem.Saved;
                taskParam.Size = taskItem.Size;

                entryID = taskItem.EntryID;
            }
            return entryID;
        }
        /// <summary>
        /// Looks in the store of the default Tasks folder.
        /// </summary>
        public TaskItem GetTaskItem(string entryID)
        {
            return GetTaskItem(entryID, Tasks);
        }
        public TaskItem GetTaskItem(string entryID, MAPIFolder mapiFolder)
        {
            return GetTaskItem(entryID, mapiFolder.StoreID);
        }
        /// <summary>
        /// Returns null when BaseService.IsNull reports either argument, when the lookup returns
        /// nothing, or when the item is not a TaskItem.
        /// </summary>
        private TaskItem GetTaskItem(string entryID, object entryIdStore)
        {
            if (BaseService.IsNull(entryID) || BaseService.IsNull(entryIdStore)) return null;
            object genericObject = Namespace.GetItemFromID(entryID, entryIdStore);
            if (genericObject == null) return null;
            TaskItem taskItem = genericObject as TaskItem;
            return taskItem;
        }
        public TaskParam GetTaskParam(string entryID)
        {
            return GetTaskParam(entryID, Tasks);
        }
        public TaskParam GetTaskParam(string entryID, MAPIFolder mapiFolder)
        {
            return GetTaskParam(entryID, mapiFolder.StoreID);
        }
        private TaskParam GetTaskParam(string entryID, object entryIdStore)
        {
            TaskItem taskItem = GetTaskItem(entryID, entryIdStore);
            return TaskItem_To_TaskParam(taskItem);
        }
        public ArrayList GetTaskList(bool original)
        {
            return GetTaskList(Tasks, original);
        }
        /// <summary>
        /// Only TaskItem entries are kept; a null folder gives an empty list.
        /// </summary>
        public ArrayList GetTaskList(MAPIFolder mapiFolder, bool original)
        {
            ArrayList al = new ArrayList();
            if (mapiFolder == null) return al;
            int count = mapiFolder.Items.Count;
            foreach (object o in mapiFolder.Items)
            {
                TaskItem taskItem = o as TaskItem;
                if (taskItem == null) continue;
                else if (original) al.Add(taskItem);
                else
                {
                    TaskParam taskParam = TaskItem_To_TaskParam(taskItem);
                    if (taskParam != null) al.Add(taskParam);
                }
            }
            return al;
        }
        /// <summary>
        /// Builds a record from a live task. Unlike the appointment conversion, it copies
        /// IsRecurring as well as the pattern.
        /// </summary>
        private TaskParam TaskItem_To_TaskParam(TaskItem taskItem)
        {
            if (taskItem == null) return null;
            TaskParam taskParam = new TaskParam();

            taskParam.Body = taskItem.Body;
            taskParam.CreationTime = taskItem.CreationTime;
            taskParam.EntryID = taskItem.EntryID;
            taskParam.LastModificationTime = taskItem.LastModificationTime;
            taskParam.MessageClass = taskItem.MessageClass;
            taskParam.Size = taskItem.Size;
            taskParam.Saved = taskItem.Saved;
            taskParam.Subject = taskItem.Subject;

            // StartDate and DueDate are copied even when Outlook reports them as OutlookMinDate,
            // so a task without dates yields a record holding that value. ReminderTime and
            // DateCompleted are filtered.
            taskParam.StartDate = taskItem.StartDate;
            taskParam.DueDate = taskItem.DueDate;
            if (taskItem.ReminderTime != OutlookMinDate) taskParam.ReminderTime = taskItem.ReminderTime;
            taskParam.ActualWork = taskItem.ActualWork;
            taskParam.BillingInformation = taskItem.BillingInformation;
            taskParam.CardData = taskItem.CardData;
            taskParam.Categories = taskItem.Categories;
            taskParam.Companies = taskItem.Companies;
            taskParam.ContactNames = taskItem.ContactNames;
            taskParam.Contacts = taskItem.Contacts;
            taskParam.Importance = Importance(taskItem.Importance);
            taskParam.IsRecurring = taskItem.IsRecurring;
            if (taskItem.IsRecurring)
            {
                RecurringPatternParam recurrenceParams = RecurrencePatternItem_To_RecurringPatternParam(
                        taskParam, taskItem.GetRecurrencePattern());
                taskParam.RecurringPattern = recurrenceParams;
            }
            taskParam.Mileage = taskItem.Mileage;
            taskParam.NoAging = taskItem.NoAging;
            taskParam.Ordinal = taskItem.Ordinal;
            taskParam.Owner = taskItem.Owner;
            taskParam.Role = taskItem.Role;
            taskParam.SchedulePlusPriority = taskItem.SchedulePlusPriority;
            taskParam.Sensitivity = Sensitivity(taskItem.Sensitivity);
            taskParam.StatusOnCompletionRecipients = taskItem.StatusOnCompletionRecipients;
            taskParam.StatusUpdateRecipients = taskItem.StatusUpdateRecipients;
            taskParam.Status = TaskStatus(taskItem.Status);
            taskParam.PercentComplete = taskItem.PercentComplete;
            if (taskItem.DateCompleted != OutlookMinDate) taskParam.DateCompleted = taskItem.DateCompleted;
            taskParam.TeamTask = taskItem.TeamTask;
            taskParam.TotalWork = taskItem.TotalWork;
            taskParam.UnRead = taskItem.UnRead;

            AttachmentItems_To_AttachmentParams(taskItem.Attachments, taskParam);

            return taskParam;
        }

        #endregion

        #region Helper

        /// <summary>
        /// Appends one AttachmentParam per Outlook attachment to param.AttachmentList. A null
        /// collection or a count of zero leaves the list untouched.
        /// </summary>
        private void AttachmentItems_To_AttachmentParams(Attachments attachmentItems, ItemParam param)
        {
            if (attachmentItems == null || attachmentItems.Count <= 0) return;
            foreach (Attachment attachment in attachmentItems)
            {
                AttachmentParam attachmentParam = new AttachmentParam(param);
                attachmentParam.DisplayName = attachment.DisplayName;
                // Any exception from reading FileName is swallowed, leaving the field at its
                // default, and the copy of this attachment continues.
                try
                {
                    attachmentParam.FileName = attachment.FileName;
                }
                catch
                {
                }
                attachmentParam.Index = attachment.Index;
                // PathName is guarded the same way as FileName.
                try
                {
                    attachmentParam.PathName = attachment.PathName;
                }
                catch
                {
                }
                // Index, Position and Type are read without guards, so an exception from any of
                // them stops the copy for this and all remaining attachments.
                attachmentParam.Position = attachment.Position;
                attachmentParam.Type = AttachmentType(attachment.Type);
                param.AttachmentList.Add(attachmentParam);
            }
        }
        /// <summary>
        /// Writes a record's recurrence rule onto an item's pattern: the type first, then start and
        /// end, then the type-specific fields with clamped values. A null record or a null pattern
        /// makes the call do nothing.
        /// </summary>
        private void RecurringPatternParam_To_RecurrencePatternItem(
            RecurringPatternParam recurrenceParam, RecurrencePattern recurrenceItem)
        {
            if (recurrenceParam == null || recurrenceItem == null) return;
            // The type is set before range, times, interval, day and month, so the client applies
            // those fields to the pattern type they belong to.
            recurrenceItem.RecurrenceType = RecurrenceType(recurrenceParam.RecurrenceType);
            // End-rule priority is NoEndDate, then a positive Occurrences, then a set
            // PatternEndDate, else no end. For example, Occurrences 10 with a PatternEndDate also
            // set writes only Occurrences, and a record with none of the three gets NoEndDate
            // true.
            recurrenceItem.PatternStartDate = recurrenceParam.PatternStartDate;
            if (recurrenceParam.NoEndDate) recurrenceItem.NoEndDate = recurrenceParam.NoEndDate;
            else if (recurrenceParam.Occurrences > 0) recurrenceItem.Occurrences = recurrenceParam.Occurrences;
            else if (recurrenceParam.PatternEndDate != DateTime.MinValue)
                recurrenceItem.PatternEndDate = recurrenceParam.PatternEndDate;
            else recurrenceItem.NoEndDate = true;
            // StartTime and Duration are written only when the parent is an appointment; for a
            // task parent, the pattern keeps its own values.
            if (recurrenceParam.ParentIsAppointment)
 // work-around	since	recurrenceItem doesn't distinguishs between AppointmentItem	&	TaskItem
            {
                recurrenceItem.StartTime = recurrenceParam.StartTime;
                recurrenceItem.Duration = recurrenceParam.Duration;
            }

            // Values are clamped before use. Interval below 1 becomes 1, Instance is held to 1
            // through 5, DayOfMonth below 1 becomes 1 with no upper bound, and MonthOfYear is held
            // to 1 through 12. For example, Interval 0, Instance 7 and MonthOfYear 13 become 1, 5
            // and 12.
            int i = recurrenceParam.Interval;
            if (i < 1) i = 1;
            int n = recurrenceParam.Instance;
            if (n < 1) n = 1;
            if (n > 5) n = 5;
            int d = recurrenceParam.DayOfMonth;
            if (d < 1) d = 1;
            int m = recurrenceParam.MonthOfYear;
            if (m < 1) m = 1;
            if (m > 12) m = 12;
            // Each case sets only the fields its pattern kind uses. A type outside these six cases
            // writes none of them, leaving only type, start and end applied. Regenerate is not
            // written by this method.
            switch (recurrenceParam.RecurrenceType)
            {
                case RecurringPatternParam.RecurrenceTypes.RecursDaily:
                    recurrenceItem.Interval = i;
                    break;
                case RecurringPatternParam.RecurrenceTypes.RecursWeekly:
                    recurrenceItem.Interval = i;
                    recurrenceItem.DayOfWeekMask = DaysOfWeek(recurrenceParam.DayOfWeekMask);
                    break;
                case RecurringPatternParam.RecurrenceTypes.RecursMonthly:
                    recurrenceItem.Interval = i;
                    recurrenceItem.DayOfMonth = d;
                    break;
                case RecurringPatternParam.RecurrenceTypes.RecursMonthlyNth:
                    recurrenceItem.Instance = n;
                    recurrenceItem.DayOfWeekMask = DaysOfWeek(recurrenceParam.DayOfWeekMask);
                    recurrenceItem.Interval = i;
                    break;
                case RecurringPatternParam.RecurrenceTypes.RecursYearly:
                    recurrenceItem.DayOfMonth = d;
                    recurrenceItem.MonthOfYear = m;
                    recurrenceItem.Interval = i;
                    break;
                case RecurringPatternParam.RecurrenceTypes.RecursYearlyNth:
                    recurrenceItem.Instance = n;
                    recurrenceItem.DayOfWeekMask = DaysOfWeek(recurrenceParam.DayOfWeekMask);
                    recurrenceItem.MonthOfYear = m;
                    recurrenceItem.Interval = i;
                    break;
            }
        }
        /// <summary>
        /// Returns null for a null pattern, or when PatternStartDate equals OutlookMinDate.
        /// Otherwise it builds a record owned by parent, using the same end-rule priority as the
        /// writing direction.
        /// </summary>
        private RecurringPatternParam RecurrencePatternItem_To_RecurringPatternParam(
            ItemParam parent, RecurrencePattern recurrenceItem)
        {
            if (recurrenceItem == null) return null;
            DateTime patternStartDate = recurrenceItem.PatternStartDate;
            if (patternStartDate == OutlookMinDate) return null;
            RecurringPatternParam recurrenceParams = new RecurringPatternParam(parent, patternStartDate);

            // The end rule is read in the same order as it is written, with OutlookMinDate in
            // place of DateTime.MinValue as the unset marker.
            if (recurrenceItem.NoEndDate) recurrenceParams.NoEndDate = recurrenceItem.NoEndDate;
            else if (recurrenceItem.Occurrences > 0) recurrenceParams.Occurrences = recurrenceItem.Occurrences;
            else if (recurrenceItem.PatternEndDate != OutlookMinDate)
                recurrenceParams.PatternEndDate = recurrenceItem.PatternEndDate;
            else recurrenceParams.NoEndDate = true;
            recurrenceParams.RecurrenceType = RecurrenceType(recurrenceItem.RecurrenceType);
            // StartTime is rebuilt by adding StartTime's hour, minute and second to
            // PatternStartDate. For example, a StartTime of 09:30:15 gives PatternStartDate plus 9
            // hours, 30 minutes and 15 seconds; fractions of a second are dropped.
            DateTime startTime = recurrenceItem.StartTime;
            recurrenceParams.StartTime = patternStartDate.AddHours(startTime.Hour).AddMinutes(
                        startTime.Minute).AddSeconds(startTime.Second);
            recurrenceParams.Duration = recurrenceItem.Duration;
            // No clamping is applied in this direction. The values are copied as Outlook reports
            // them, and Regenerate is read even though the writing direction never sets it.
            recurrenceParams.DayOfMonth = recurrenceItem.DayOfMonth;
            recurrenceParams.DayOfWeekMask = DaysOfWeek(recurrenceItem.DayOfWeekMask);
            recurrenceParams.Instance = recurrenceItem.Instance;
            recurrenceParams.Interval = recurrenceItem.Interval;
            recurrenceParams.MonthOfYear = recurrenceItem.MonthOfYear;
            recurrenceParams.Regenerate = recurrenceItem.Regenerate;
            return recurrenceParams;
        }

        #endregion

        #region Enum conversions

        /// <summary> Converts Outlook.OlAttachmentType into ALBELOR.MSOutlook.AttachmentParam.AttachmentType </summary>
        internal static AttachmentParam.AttachmentType AttachmentType(OlAttachmentType attachmentType)
        {
            // olByValue, and every value not listed, falls to ByValue.
            switch (attachmentType)
            {
                case OlAttachmentType.olByReference:
                    return AttachmentParam.AttachmentType.ByReference;
                case OlAttachmentType.olEmbeddeditem:
                    return AttachmentParam.AttachmentType.Embeddeditem;
                case OlAttachmentType.olOLE:
                    return AttachmentParam.AttachmentType.OLE;
                default:
                    return AttachmentParam.AttachmentType.ByValue;
            }
        }
        /// <summary> Converts ALBELOR.MSOutlook.AttachmentParam.AttachmentType into Outlook.OlAttachmentType </summary>
        internal static OlAttachmentType AttachmentType(AttachmentParam.AttachmentType attachmentType)
        {
            // ByValue, and any value not listed, gives olByValue, the type also used for the
            // signature attachment.
            switch (attachmentType)
            {
                case AttachmentParam.AttachmentType.ByReference:
                    return OlAttachmentType.olByReference;
                case AttachmentParam.AttachmentType.Embeddeditem:
                    return OlAttachmentType.olEmbeddeditem;
                case AttachmentParam.AttachmentType.OLE:
                    return OlAttachmentType.olOLE;
                default:
                    return OlAttachmentType.olByValue;
            }
        }

        /// <summary> Converts Outlook.OlBusyStatus into ALBELOR.MSOutlook.AppointmentParam.BusyStatus </summary>
        internal static AppointmentParam.BusyStati BusyStatus(OlBusyStatus busystatus)
        {
            // olFree, and any value not listed, becomes Free.
            switch (busystatus)
            {
                case OlBusyStatus.olTentative:
                    return AppointmentParam.BusyStati.Tentative;
                case OlBusyStatus.olBusy:
                    return AppointmentParam.BusyStati.Busy;
                case OlBusyStatus.olOutOfOffice:
                    return AppointmentParam.BusyStati.OutOfOffice;
                default:
                    return AppointmentParam.BusyStati.Free;
            }
        }
        /// <summary> Converts ALBELOR.MSOutlook.AppointmentParam.BusyStatus into Outlook.OlBusyStatus </summary>
        internal static OlBusyStatus BusyStatus(AppointmentParam.BusyStati busystatus)
        {
            // Free, and any value not listed, becomes olFree.
            switch (busystatus)
            {
                case AppointmentParam.BusyStati.Tentative:
                    return OlBusyStatus.olTentative;
                case AppointmentParam.BusyStati.Busy:
                    return OlBusyStatus.olBusy;
                case AppointmentParam.BusyStati.OutOfOffice:
                    return OlBusyStatus.olOutOfOffice;
                default:
                    return OlBusyStatus.olFree;
            }
        }

        /// <summary> Converts Outlook.OlNoteColor into ALBELOR.MSOutlook.ItemParam.Colors </summary>
        internal static ItemParam.Colors Color(OlNoteColor color)
        {
            // olWhite, and any color not listed, becomes White.
            switch (color)
            {
                case OlNoteColor.olBlue:
                    return ItemParam.Colors.Blue;
                case OlNoteColor.olGreen:
                    return ItemParam.Colors.Green;
                case OlNoteColor.olPink:
                    return ItemParam.Colors.Pink;
                case OlNoteColor.olYellow:
                    return ItemParam.Colors.Yellow;
                default:
                    return ItemParam.Colors.White;
            }
        }
        /// <summary> Converts ALBELOR.MSOutlook.ItemParam.Colors into Outlook.OlNoteColor </summary>
        internal static OlNoteColor Color(ItemParam.Colors color)
        {
            // White, and any color not listed, becomes olWhite.
            switch (color)
            {
                case ItemParam.Colors.Blue:
                    return OlNoteColor.olBlue;
                case ItemParam.Colors.Green:
                    return OlNoteColor.olGreen;
                case ItemParam.Colors.Pink:
                    return OlNoteColor.olPink;
                case ItemParam.Colors.Yellow:
                    return OlNoteColor.olYellow;
                default:
                    return OlNoteColor.olWhite;
            }
        }

        /// <summary> Converts Outlook.OlDaysOfWeek into ALBELOR.MSOutlook.RecurringPatternParam.DaysOfWeek </summary>
        internal static RecurringPatternParam.DaysOfWeek DaysOfWeek(OlDaysOfWeek daysOfWeek)
        {
            // Converted by an integer cast rather than a switch, so both enums must use the same
            // numeric value for each day. Combined day bits in a mask pass through unchanged, and
            // a number with no named member is not rejected.
            int i = (int)daysOfWeek;
            RecurringPatternParam.DaysOfWeek daysOfWeekCty = (RecurringPatternParam.DaysOfWeek)i;
            return daysOfWeekCty;
        }
        /// <summary> Converts ALBELOR.MSOutlook.RecurringPatternParam.DaysOfWeek into Outlook.OlDaysOfWeek </summary>
        internal static OlDaysOfWeek DaysOfWeek(RecurringPatternParam.DaysOfWeek daysOfWeek)
        {
            // Same integer-cast rule as the opposite direction; the mask value crosses unchanged.
            int i = (int)daysOfWeek;
            OlDaysOfWeek daysOfWeekCty = (OlDaysOfWeek)i;
            return daysOfWeekCty;
        }

        /// <summary> Converts Outlook.OlDisplayType into ALBELOR.MSOutlook.ItemParam.DisplayTypes </summary>
        internal static ItemParam.DisplayTypes DisplayType(OlDisplayType displayType)
        {
            // Integer cast, so each display type must carry the same number in both enums; unnamed
            // numbers pass through.
            int i = (int)displayType;
            ItemParam.DisplayTypes displayTypeCty = (ItemParam.DisplayTypes)i;
            return displayTypeCty;
        }
        /// <summary> Converts ALBELOR.MSOutlook.ItemParam.DisplayTypes into Outlook.OlDisplayType </summary>
        internal static OlDisplayType DisplayType(ItemParam.DisplayTypes displayType)
        {
            // Integer cast in the opposite direction, with the same matching-number rule.
            int i = (int)displayType;
            OlDisplayType displayTypeCty = (OlDisplayType)i;
            return displayTypeCty;
        }

        /// <summary> Converts Outlook.OlGender into ALBELOR.MSOutlook.ItemParam.Genders </summary>
        internal static ItemParam.Genders Gender(OlGender gender)
        {
            // olUnspecified, and any value not listed, becomes Unspecified.
            switch (gender)
            {
                case OlGender.olFemale:
                    return ItemParam.Genders.Female;
                case OlGender.olMale:
                    return ItemParam.Genders.Male;
                default:
                    return ItemParam.Genders.Unspecified;
            }
        }
        /// <summary> Converts ALBELOR.MSOutlook.ItemParam.Genders into Outlook.OlGender </summary>
        internal static OlGender Gender(ItemParam.Genders gender)
        {
            // Unspecified, and any value not listed, becomes olUnspecified.
            switch (gender)
            {
                case ItemParam.Genders.Female:
                    return OlGender.olFemale;
                case ItemParam.Genders.Male:
                    return OlGender.olMale;
                default:
                    return OlGender.olUnspecified;
            }
        }

        /// <summary> Converts Outlook.OlImportance into ALBELOR.MSOutlook.ItemParam.Importances </summary>
        internal static ItemParam.Importances Importance(OlImportance importance)
        {
            // olImportanceNormal, and any value not listed, becomes Normal.
            switch (importance)
            {
                case OlImportance.olImportanceHigh:
                    return ItemParam.Importances.High;
                case OlImportance.olImportanceLow:
                    return ItemParam.Importances.Low;
                default:
                    return ItemParam.Importances.Normal;
            }
        }
        /// <summary> Converts ALBELOR.MSOutlook.ItemParam.Importances into Outlook.OlImportance </summary>
        internal static OlImportance Importance(ItemParam.Importances importance)
        {
            // Normal, and any value not listed, becomes olImportanceNormal.
            switch (importance)
            {
                case ItemParam.Importances.High:
                    return OlImportance.olImportanceHigh;
                case ItemParam.Importances.Low:
                    return OlImportance.olImportanceLow;
                default:
                    return OlImportance.olImportanceNormal;
            }
        }

        /// <summary> Converts Outlook.OlMailingAddress into ALBELOR.MSOutlook.ItemParam.MailingAddresses </summary>
        internal static ItemParam.MailingAddresses MailingAddress(OlMailingAddress mailingaddress)
        {
            // olNone, and any value not listed, becomes None.
            switch (mailingaddress)
            {
                case OlMailingAddress.olHome:
                    return ItemParam.MailingAddresses.Home;
                case OlMailingAddress.olBusiness:
                    return ItemParam.MailingAddresses.Business;
                case OlMailingAddress.olOther:
                    return ItemParam.MailingAddresses.Other;
                default:
                    return ItemParam.MailingAddresses.None;
            }
        }
        /// <summary> Converts ALBELOR.MSOutlook.ItemParam.MailingAddresses into Outlook.OlMailingAddress </summary>
        internal static OlMailingAddress MailingAddress(ItemParam.MailingAddresses mailingaddress)
        {
            // None, and any value not listed, becomes olNone.
            switch (mailingaddress)
            {
                case ItemParam.MailingAddresses.Home:
                    return OlMailingAddress.olHome;
                case ItemParam.MailingAddresses.Business:
                    return OlMailingAddress.olBusiness;
                case ItemParam.MailingAddresses.Other:
                    return OlMailingAddress.olOther;
                default:
                    return OlMailingAddress.olNone;
            }
        }

        /// <summary> Converts Outlook.OlMeetingStatus into ALBELOR.MSOutlook.AppointmentParam.MeetingStatus </summary>
        internal static AppointmentParam.MeetingStati MeetingStatus(OlMeetingStatus meetingstatus)
        {
            // olNonMeeting, and any value not listed, becomes NonMeeting.
            switch (meetingstatus)
            {
                case OlMeetingStatus.olMeeting:
                    return AppointmentParam.MeetingStati.Meeting;
                case OlMeetingStatus.olMeetingReceived:
                    return AppointmentParam.MeetingStati.MeetingReceived;
                case OlMeetingStatus.olMeetingCanceled:
                    return AppointmentParam.MeetingStati.MeetingCanceled;
                default:
                    return AppointmentParam.MeetingStati.NonMeeting;
            }
        }
        /// <summary> Converts ALBELOR.MSOutlook.AppointmentParam.MeetingStatus into Outlook.OlMeetingStatus </summary>
        internal static OlMeetingStatus MeetingStatus(AppointmentParam.MeetingStati meetingstatus)
        {
            // NonMeeting, and any value not listed, becomes olNonMeeting.
            switch (meetingstatus)
            {
                case AppointmentParam.MeetingStati.Meeting:
                    return OlMeetingStatus.olMeeting;
                case AppointmentParam.MeetingStati.MeetingReceived:
                    return OlMeetingStatus.olMeetingReceived;
                case AppointmentParam.MeetingStati.MeetingCanceled:
                    return OlMeetingStatus.olMeetingCanceled;
                default:
                    return OlMeetingStatus.olNonMeeting;
            }
        }

        /// <summary> Converts Outlook.OlNetMeetingType into ALBELOR.MSOutlook.AppointmentParam.NetMeetingType </summary>
        internal static AppointmentParam.NetMeetingTypes NetMeetingType(OlNetMeetingType netmeetingType)
        {
            // Any value other than olNetShow, including olNetMeeting, becomes NetMeeting.
            // Converting it back then yields olNetMeeting.
            switch (netmeetingType)
            {
                case OlNetMeetingType.olNetShow:
                    return AppointmentParam.NetMeetingTypes.NetShow;
                default:
                    return AppointmentParam.NetMeetingTypes.NetMeeting;
            }
        }
        /// <summary> Converts ALBELOR.MSOutlook.AppointmentParam.NetMeetingType into Outlook.OlNetMeetingType </summary>
        internal static OlNetMeetingType NetMeetingType(AppointmentParam.NetMeetingTypes netmeetingType)
        {
            // Only NetShow maps to olNetShow; everything else yields olNetMeeting.
            switch (netmeetingType)
            {
                case AppointmentParam.NetMeetingTypes.NetShow:
                    return OlNetMeetingType.olNetShow;
                default:
                    return OlNetMeetingType.olNetMeeting;
            }
        }

        /// <summary> Converts Outlook.OlRecurrenceState into ALBELOR.MSOutlook.AppointmentParam.RecurrenceState </summary>
        internal static AppointmentParam.RecurrenceStates RecurrenceState(OlRecurrenceState recurrenceState)
        {
            // olApptNotRecurring, and any value not listed, becomes ApptNotRecurring.
            switch (recurrenceState)
            {
                case OlRecurrenceState.olApptException:
                    return AppointmentParam.RecurrenceStates.ApptException;
                case OlRecurrenceState.olApptOccurrence:
                    return AppointmentParam.RecurrenceStates.ApptOccurrence;
                case OlRecurrenceState.olApptMaster:
                    return AppointmentParam.RecurrenceStates.ApptMaster;
                default:
                    return AppointmentParam.RecurrenceStates.ApptNotRecurring;
            }
        }
        /// <summary> Converts ALBELOR.MSOutlook.AppointmentParam.RecurrenceState into Outlook.OlRecurrenceState </summary>
        internal static OlRecurrenceState RecurrenceState(AppointmentParam.RecurrenceStates recurrenceState)
        {
            // ApptNotRecurring, and any value not listed, becomes olApptNotRecurring.
            switch (recurrenceState)
            {
                case AppointmentParam.RecurrenceStates.ApptException:
                    return OlRecurrenceState.olApptException;
                case AppointmentParam.RecurrenceStates.ApptOccurrence:
                    return OlRecurrenceState.olApptOccurrence;
                case AppointmentParam.RecurrenceStates.ApptMaster:
                    return OlRecurrenceState.olApptMaster;
                default:
                    return OlRecurrenceState.olApptNotRecurring;
            }
        }

        /// <summary> Converts Outlook.OlRecurrenceType into ALBELOR.MSOutlook.RecurringPatternParam.RecurrenceType </summary>
        internal static RecurringPatternParam.RecurrenceTypes RecurrenceType(OlRecurrenceType recurrenceType)
        {
            // Integer cast, so the record enum must use Outlook's numbers. The switch in
            // RecurringPatternParam_To_RecurrencePatternItem writes type-specific fields only when
            // the value names one of its six cases.
            int i = (int)recurrenceType;
            RecurringPatternParam.RecurrenceTypes recurrenceTypeCty = (RecurringPatternParam.RecurrenceTypes)i;
            return recurrenceTypeCty;
        }
        /// <summary> Converts ALBELOR.MSOutlook.RecurringPatternParam.RecurrenceType into Outlook.OlRecurrenceType </summary>
        internal static OlRecurrenceType RecurrenceType(RecurringPatternParam.RecurrenceTypes recurrenceType)
        {
            // Integer cast back to Outlook's type; a record value with no Outlook counterpart
            // passes through unchecked.
            int i = (int)recurrenceType;
            OlRecurrenceType recurrenceTypeCty = (OlRecurrenceType)i;
            return recurrenceTypeCty;
        }

        /// <summary> Converts Outlook.OlResponseStatus into ALBELOR.MSOutlook.AppointmentParam.ResponseStatus </summary>
        internal static AppointmentParam.ResponseStati ResponseStatus(OlResponseStatus responseStatus)
        {
            // olResponseNone and any value not listed both give ResponseNone.
            switch (responseStatus)
            {
                case OlResponseStatus.olResponseOrganized:
                    return AppointmentParam.ResponseStati.ResponseOrganized;
                case OlResponseStatus.olResponseTentative:
                    return AppointmentParam.ResponseStati.ResponseTentative;
                case OlResponseStatus.olResponseAccepted:
                    return AppointmentParam.ResponseStati.ResponseAccepted;
                case OlResponseStatus.olResponseDeclined:
                    return AppointmentParam.ResponseStati.ResponseDeclined;
                case OlResponseStatus.olResponseNotResponded:
                    return AppointmentParam.ResponseStati.ResponseNotResponded;
                case OlResponseStatus.olResponseNone:
                    return AppointmentParam.ResponseStati.ResponseNone;
                default:
                    return AppointmentParam.ResponseStati.ResponseNone;

            }
        }
        /// <summary> Converts ALBELOR.MSOutlook.AppointmentParam.ResponseStatus into Outlook.OlResponseStatus </summary>
        internal static OlResponseStatus ResponseStatus(AppointmentParam.ResponseStati responseStatus)
        {
            // ResponseNone and any value not listed both give olResponseNone.
            switch (responseStatus)
            {
                case AppointmentParam.ResponseStati.ResponseOrganized:
                    return OlResponseStatus.olResponseOrganized;
                case AppointmentParam.ResponseStati.ResponseTentative:
                    return OlResponseStatus.olResponseTentative;
                case AppointmentParam.ResponseStati.ResponseAccepted:
                    return OlResponseStatus.olResponseAccepted;
                case AppointmentParam.ResponseStati.ResponseDeclined:
                    return OlResponseStatus.olResponseDeclined;
                case AppointmentParam.ResponseStati.ResponseNotResponded:
                    return OlResponseStatus.olResponseNotResponded;
                case AppointmentParam.ResponseStati.ResponseNone:
                    return OlResponseStatus.olResponseNone;
                default:
                    return OlResponseStatus.olResponseNone;
            }
        }

        /// <summary> Converts Outlook.OlSensitivity into ALBELOR.MSOutlook.ItemParam.Sensitivities </summary>
        internal static ItemParam.Sensitivities Sensitivity(OlSensitivity sensitivity)
        {
            // olNormal, and any value not listed, becomes Normal.
            switch (sensitivity)
            {
                case OlSensitivity.olConfidential:
                    return ItemParam.Sensitivities.Confidential;
                case OlSensitivity.olPersonal:
                    return ItemParam.Sensitivities.Personal;
                case OlSensitivity.olPrivate:
                    return ItemParam.Sensitivities.Private;
                default:
                    return ItemParam.Sensitivities.Normal;
            }
        }
        /// <summary> Converts ALBELOR.MSOutlook.ItemParam.Sensitivities into Outlook.OlSensitivity </summary>
        internal static OlSensitivity Sensitivity(ItemParam.Sensitivities sensitivity)
        {
            // Normal, and any value not listed, becomes olNormal.
            switch (sensitivity)
            {
                case ItemParam.Sensitivities.Confidential:
                    return OlSensitivity.olConfidential;
                case ItemParam.Sensitivities.Personal:
                    return OlSensitivity.olPersonal;
                case ItemParam.Sensitivities.Private:
                    return OlSensitivity.olPrivate;
                default:
                    return OlSensitivity.olNormal;
            }
        }

        /// <summary> Converts Outlook.OlTaskStatus into ALBELOR.MSOutlook.TaskParam.TaskStatus </summary>
        internal static TaskParam.TaskStatus TaskStatus(OlTaskStatus taskstatus)
        {
            // olTaskNotStarted, and any value not listed, becomes NotStarted.
            switch (taskstatus)
            {
                case OlTaskStatus.olTaskInProgress:
                    return TaskParam.TaskStatus.InProgress;
                case OlTaskStatus.olTaskComplete:
                    return TaskParam.TaskStatus.Complete;
                case OlTaskStatus.olTaskWaiting:
                    return TaskParam.TaskStatus.Waiting;
                case OlTaskStatus.olTaskDeferred:
                    return TaskParam.TaskStatus.Deferred;
                default:
                    return TaskParam.TaskStatus.NotStarted;
            }
        }
        /// <summary> Converts ALBELOR.MSOutlook.TaskParam.TaskStatus into Outlook.OlTaskStatus </summary>
        internal static OlTaskStatus TaskStatus(TaskParam.TaskStatus taskstatus)
        {
            // NotStarted, and any value not listed, becomes olTaskNotStarted.
            switch (taskstatus)
            {
                case TaskParam.TaskStatus.InProgress:
                    return OlTaskStatus.olTaskInProgress;
                case TaskParam.TaskStatus.Complete:
                    return OlTaskStatus.olTaskComplete;
                case TaskParam.TaskStatus.Waiting:
                    return OlTaskStatus.olTaskWaiting;
                case TaskParam.TaskStatus.Deferred:
                    return OlTaskStatus.olTaskDeferred;
                default:
                    return OlTaskStatus.olTaskNotStarted;
            }
        }

        /// <summary> Converts Outlook.OlTrackingStatus into ALBELOR.MSOutlook.ItemParam.TrackingStatus </summary>
        internal static ItemParam.TrackingStati TrackingStatus(OlTrackingStatus trackingStatus)
        {
            // Integer cast, so tracking states must carry the same numbers in both enums; unnamed
            // numbers pass through.
            int i = (int)trackingStatus;
            ItemParam.TrackingStati trackingStatusCty = (ItemParam.TrackingStati)i;
            return trackingStatusCty;
        }
        /// <summary> Converts ALBELOR.MSOutlook.ItemParam.TrackingStatus into Outlook.OlTrackingStatus </summary>
        internal static OlTrackingStatus TrackingStatus(ItemParam.TrackingStati trackingStatus)
        {
            // Integer cast in the opposite direction, with the same matching-number rule.
            int i = (int)trackingStatus;
            OlTrackingStatus trackingStatusCty = (OlTrackingStatus)i;
            return trackingStatusCty;
        }

        #endregion

    }



}

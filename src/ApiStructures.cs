using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;

namespace LocalOutlookSync
{
    class ApiResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
        public UserId userId { get; set; }
        public List<EventItem> Events { get; set; }
        public List<SpecialTimeItem> SpecialTime { get; set; }
        public List<AbsenceItem> Absences { get; set; }
        public bool blocked { get; set; }
    }

    class UserId
    {
        public int MA_ID { get; set; }
        public int USER_ID { get; set; }
        public string USER_FIRSTNAME { get; set; }
        public string USER_SURNAME { get; set; }
    }

    class EventItem
    {
        public Int32 MP_DB_ID { get; set; }
        public string DateTimeFrom { get; set; }
        public string DateTimeUntil { get; set; }
        public string CustomerName { get; set; }
        public string Description { get; set; }
        public Int32 TerminTypeNr { get; set; }
        public string CustomerStreet {  get; set; }
        public string CustomerPLZ {  get; set; }
        public string CustomerOrt { get; set; }
        public string CustomerHauoptTel {  get; set; }
        public string CustomerHauoptMobil { get; set; }
        public string OrderNr { get; set; }
        public string OrderName { get; set; }
        public string OperationNr { get; set; }
        public string OperationName { get; set; }
        public string APFirstname { get; set; }
        public string APSurname { get; set; }
        public string APTele {  get; set; }
        public string APMobileNr { get; set; }
        public string APMail { get; set; }
        public string OVID { get; set; }
        public string UMID_VA {  get; set; }
        public string CREATE_BY {  get; set; }
        public string CREATE_DATE { get; set; }
        public string UPDATE_BY {  get; set; }
        public string UPDATE_DATE { get; set; }
        public string EventStatus {  get; set; }
        public List<AdditionalPerson> AdditionalPersons { get; set; }
        public List<EventLogItem> EventLog { get; set; }
    }

    class AdditionalPerson
    {
        public int MITARBEITER_ID {  get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public int? TerminTypeNr { get; set; }
    }

    class EventLogItem
    {
        public string EVENTLOG_ID {  get; set; }
        public string Mode { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string Date { get; set; }
        public string Description { get; set; }
    }

    class SpecialTimeItem
    {
        public Int32 DB_ID { get; set; }
        public string DateTimeFrom { get; set; }
        public string DateTimeUntil { get; set; }
        public string Description { get; set; }
        public string Designation { get; set; }


    }

    class AbsenceItem
    {
        public Int32 DB_ID { get; set; }
        public string DateTimeFrom { get; set; }
        public string DateTimeUntil { get; set; }
        public string Description { get; set; }
        public string Designation { get; set; }
    }
}

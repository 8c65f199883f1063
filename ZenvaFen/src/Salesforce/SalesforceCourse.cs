/*
 * Holds one course record as mutable properties: text details, a start date, a length in days and
 * a fee, seven session dates paired with five places-left counts, and a linked facility. Dates and
 * numbers are nullable, so an unset value stays null rather than zero or DateTime.MinValue.
 */
using System;

namespace ZenvaFen.Salesforce
{
    public class SalesforceCourse
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public DateTime? StartDate { get; set; }
        public double? Days { get; set; }
        public double? Fee { get; set; }
        public DateTime? ConceptsDate { get; set; }
        public DateTime? StudentOptionsDate { get; set; }
        public DateTime? TimetableDev1Date { get; set; }
        public DateTime? TimetableDev2Date { get; set; }
        public DateTime? DailyOrganiserDate { get; set; }
        public DateTime? Primary1Date { get; set; }
        public DateTime? Primary2Date { get; set; }
        public double? ConceptsPlacesLeft { get; set; }
        public double? StudentOptionsPlacesLeft { get; set; }
        /// <summary>
        /// One places-left count covers both TimetableDev1Date and TimetableDev2Date, just as
        /// PrimaryPlacesLeft below covers both Primary dates.
        /// </summary>
        public double? TimetableDevPlacesLeft { get; set; }
        public double? DailyOrganiserPlacesLeft { get; set; }
        public double? PrimaryPlacesLeft { get; set; }
        /// <summary>
        /// Facility refers to a separate object and stays null until assigned.
        /// </summary>
        public SalesforceFacility Facility { get; set; }
    }
}

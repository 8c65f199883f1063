/*
 * Contracts for a file's calendar. A date source lists the days and date dictionaries for a file
 * and an optional current date, checks a requested date, steps to the previous or next date and
 * gives the linked start. IDate holds one date's display text, order and flags, and IDay pairs a
 * day number with its display text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenvaFen;

namespace ZenvaFen.Dependency
{
    public interface IDateSource
    {
        Task<IEnumerable<IDay>> Days(long fileId, DateTime? currentDate);
        Task<IEnumerable<Dictionary<string, IDate>>> All(long fileId, DateTime? currentDate);
        Task<IEnumerable<Dictionary<string, IDate>>> Some(long fileId, DateTime? currentDate);

        /// <summary>
        /// Both date arguments are nullable while the result is a plain DateTime, so
        /// implementations must still produce a concrete date when the current or requested date is
        /// missing.
        /// </summary>
        Task<DateTime> Validate(long fileId, DateTime? currentDate, DateTime? date);
        Task<DateTime> Previous(long fileId, DateTime date);
        Task<DateTime> Next(long fileId, DateTime date);
        Task<DateTime> LinkedStart(long fileId);
        Task<IDate> Current(long fileId, DateTime?date);

    }

    public interface IDate
    {
        DateTime Date { get; set; }
        string Name { get; set; }
        string Display { get; set; }
        string? Code { get; set; }
        int Order { get; set; }
        bool Closure { get; set; }
        bool Edit { get; set; }
        bool Set { get; set; }
        bool Cycle { get; set; }
        bool Selected { get; set; }
        int? Status { get; set; }
    }

    public interface IDay
    {
        int Day { get; set; }
        string Display { get; set; }
    }
}

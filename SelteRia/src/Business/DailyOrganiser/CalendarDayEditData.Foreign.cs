using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ZenvaFen;
using SelteRia.DBData.Primary;
using Primary = SelteRia.DBData.Primary;

namespace SelteRia.Business.DailyOrganiser
{
   public partial class CalendarDayEditData
   {
      /// <summary>
      /// Called in response to Calendar Day Edit changes
      /// </summary>
      /// <param name="calendarId">ID of the calendar that has been edited</param>
      /// <param name="requestorId">ID of the requestor</param>
      /// <param name="initialDates">Calendar days before the edit</param>
      /// <param name="updatedDates">Calendar days after the edit</param>
      /// <param name="db">Database connection</param>
      internal async static Task ApplyDayEditChanges(int calendarId, int requestorId, Primary.Model.DO_CalendarDay[] initialDates, Primary.Model.DO_CalendarDay[] updatedDates, TDSContext db, Action<string>? logging = null)
      {
         // The calculation method is worked out from both snapshots. A change from either side can
         // trigger a recalculation.
         var initialCurrentCalcMethod = GroupingData.DetermineCurrentCalcMethod(initialDates);
         var updatedCurrentCalcMethod = GroupingData.DetermineCurrentCalcMethod(updatedDates);
         if (initialCurrentCalcMethod == Primary.Model.GA_Grouping.CALC_Method.ACTIVITY_OPERATION || updatedCurrentCalcMethod == Primary.Model.GA_Grouping.CALC_Method.OPERATION_CALC)
         {
            // Activities, lessons and year groups are all recalculated for the operation-based
            // methods.
            await CalendarDaysData.SetActivitiesCalendarDays(calendarId);
            await CalendarDaysData.SetLessonsCalendarDays(calendarId);
            await CalendarDaysData.SetYearGroupCalendarDays(calendarId);
         }
         else if (initialCurrentCalcMethod == Primary.Model.GA_Grouping.CALC_Method.ACTIVITY_SPECIFIC || updatedCurrentCalcMethod == Primary.Model.GA_Grouping.CALC_Method.ACTIVITY_SPECIFIC)
         {
            // Activity-specific calculation only needs the activity days refreshed.
            await CalendarDaysData.SetActivitiesCalendarDays(calendarId);
         }
         else if (initialCurrentCalcMethod == Primary.Model.GA_Grouping.CALC_Method.LESSON_SPECIFIC || updatedCurrentCalcMethod == Primary.Model.GA_Grouping.CALC_Method.LESSON_SPECIFIC)
         {
            // Lesson-specific calculation refreshes lessons and year groups but not activities.
            await CalendarDaysData.SetLessonsCalendarDays(calendarId);
            await CalendarDaysData.SetYearGroupCalendarDays(calendarId);
         }
      }
      /// <summary>
      /// Called in response to Calendar Start Up edits
      /// </summary>
      /// <param name="calendarId">ID of the calendar that has been edited</param>
      /// <param name="requestorId">ID of the requestor</param>
      /// <param name="initialDates">Calendar days before the edit</param>
      /// <param name="updatedDates">Calendar days after the edit</param>
      /// <param name="db">Database connection</param>
      internal async static Task ApplyCycleStartChanges(int calendarId, int requestorId, Primary.Model.DO_CalendarDay[] initialDates, Primary.Model.DO_CalendarDay[] updatedDates, TDSContext db)
      {
         // First throws if a snapshot has no opening day. Both snapshots therefore need one
         // opening day to be present.
         var initialCycleStart = initialDates.First(a => a.Opening == true);
         var updatedCycleStart = updatedDates.First(a => a.Opening == true);

         var initialCurrentCalcMethod = GroupingData.DetermineCurrentCalcMethod(initialDates);
         var updatedCurrentCalcMethod = GroupingData.DetermineCurrentCalcMethod(updatedDates);         
         if (initialCurrentCalcMethod == Primary.Model.GA_Grouping.CALC_Method.ACTIVITY_OPERATION || updatedCurrentCalcMethod == Primary.Model.GA_Grouping.CALC_Method.OPERATION_CALC)
         {
            // Lessons and activities are only moved when the cycle start date or its timetable day
            // order index has changed.
            if (updatedCycleStart != null && (initialCycleStart.Date != updatedCycleStart.Date || (initialCycleStart.TimetableDOIndex != updatedCycleStart.TimetableDOIndex)))
            {
               // The new cycle must match both the start date and the week start. If no cycle
               // matches, nothing is adjusted.
               Primary.Model.SA_Cycle? newCycle = await db.SA_Cycles.Where(p => p.CycleStart.Date == updatedCycleStart.Date && p.WeekStart == updatedCycleStart.TimetableDOIndex).FirstOrDefaultAsync();
               if (newCycle != null)
               {
                  await CalendarStartSetupData.CalendarStartupAdjustLessons(calendarId, newCycle.Id, requestorId, db);
                  await CalendarStartSetupData.CalendarStartupAdjustActivities(calendarId, newCycle.Id, requestorId, db);
               }
            }
         }
      }
   }
}

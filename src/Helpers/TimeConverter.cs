/*
 * Converts a UTC DateTime into the time of one fixed, named system time zone.
 */
using System;

namespace EVVEVAN.Redesign.PsdbService.Service.Helpers
{
    public class TimeConverter
    {
		 public static DateTime ToLocal(DateTime timeToConvert)
		 {
			 TimeZoneInfo localZone = TimeZoneInfo.FindSystemTimeZoneById("Romance Standard Time");

			 return TimeZoneInfo.ConvertTimeFromUtc(timeToConvert, localZone);
		 }
	}
}

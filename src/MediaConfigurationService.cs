/*
 * Reads an XML file and turns each Configuration element into a MediaConfiguration.
 * GetMediaConfigurations loads and checks the file, then hands each element to
 * MapToMediaConfiguration, which reads attributes and child elements and calls ParseDayTime to
 * turn a weekday name plus a time into a concrete date within the coming week.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml.Linq;
using EVVEVAN.Redesign.PsdbService.Service.Contract;
using EVVEVAN.Redesign.PsdbService.Service.Model;

namespace EVVEVAN.Redesign.PsdbService.Service
{
	[Serializable]
	 public class MediaConfigurationService : IMediaConfigurationService
	 {
		 public IEnumerable<MediaConfiguration> GetMediaConfigurations(string filepath)
		 {
			 if (string.IsNullOrEmpty(filepath)) throw new ArgumentNullException("filepath", "filepath cannot be null or empty");

			 var xmlDoc = XDocument.Load(filepath);

			 var xmlValidation = xmlDoc.Descendants("Configuration");

			 if (!xmlValidation.Any())
				 throw new ConfigurationErrorsException(string.Format("The configuration file {0} is malformed.", filepath));

			 // Select is lazy: elements are mapped, and mapping errors thrown, only when the
			 // result is enumerated, and again on every enumeration.
			 return xmlValidation.Select(MapToMediaConfiguration);
		 }

		 private MediaConfiguration MapToMediaConfiguration(XElement configuration)
		 {
			 var mediaConfiguration = new MediaConfiguration();

			 var position = configuration.Attributes("position").FirstOrDefault();

			 if(position == null) throw new ArgumentNullException("position","Position attribute is null/empty in configuration node");

			 var startDay = configuration.Attributes("startDay").FirstOrDefault();
			 var startTime = configuration.Attributes("startTime").FirstOrDefault();

			 var endDay = configuration.Attributes("endDay").FirstOrDefault();
			 var endTime = configuration.Attributes("endTime").FirstOrDefault();

			 // Start and End are set only when both their day and time attributes exist; otherwise
			 // they stay null.
			 if (startDay != null && startTime != null)
				 mediaConfiguration.Start = ParseDayTime(startDay.Value, startTime.Value);

			 if (endDay != null && endTime != null)
				 mediaConfiguration.End = ParseDayTime(endDay.Value, endTime.Value);

			 mediaConfiguration.Position = int.Parse(position.Value);

			 var slug = configuration.Descendants("Slug").FirstOrDefault();
			 if (slug != null)
			 {
				 mediaConfiguration.Slug = slug.Value;
			 }

			 var alternateTitle = configuration.Descendants("AlternateTitle").FirstOrDefault();
			 if(alternateTitle != null)
			 {
				 mediaConfiguration.AlternateTitle = alternateTitle.Value;
			 }

			 var filterTitle = configuration.Descendants("FilterTitle").FirstOrDefault();
			 if (filterTitle != null)
			 {
				 mediaConfiguration.FilterTitle = filterTitle.Value;
			 }

			 // The range is set only when the matching elements hold exactly two descendants in
			 // total, read as Start and End.
			 var announcedBroadcastTimes = configuration.Descendants("AnnoncedBroadcastTimeRange");
			 if(announcedBroadcastTimes.Descendants().Count() == 2)
			 {
				 var startDate = DateTime.Parse(announcedBroadcastTimes.Descendants("Start").FirstOrDefault().Value);
				 var endDate = DateTime.Parse(announcedBroadcastTimes.Descendants("End").FirstOrDefault().Value);

				 mediaConfiguration.AnnouncedBroadcastRange = new List<DateTime>{startDate, endDate};
			 }

			 return mediaConfiguration;
		 }

		 /// <summary>
		 /// Tries today and the next six days, comparing the English weekday name
		 /// case-insensitively; e.g. on a Wednesday, "friday" gives the date two days ahead with
		 /// the parsed hour, minute and second. A name matching no weekday yields the current local
		 /// time.
		 /// </summary>
		 private static DateTime ParseDayTime(string day, string time)
		 {
			 for (int i = 0; i < 7; i++)
			 {
				 if (DateTime.Now.AddDays(i).DayOfWeek.ToString().ToLowerInvariant() == day.ToLowerInvariant())
				 {
					 var parsedTime = DateTime.Parse(time);
					 var parsedDate = DateTime.Now.AddDays(i);

					 return new DateTime(parsedDate.Year, parsedDate.Month, parsedDate.Day, parsedTime.Hour, parsedTime.Minute, parsedTime.Second);
				 }
			 }

			 return DateTime.Now;
		 }

	 }
}

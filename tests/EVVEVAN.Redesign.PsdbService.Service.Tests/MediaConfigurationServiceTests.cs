/*
 * Writes temporary XML files through PsdbServiceTests.WriteConfiguration, which wraps the given
 * elements in a Configurations root and records each path in _files. Dispose then deletes those
 * files, and xunit builds a new instance and calls Dispose for every test. One test checks every
 * value GetMediaConfigurations reads from a Configuration element. The other checks how an empty
 * path, a wrong element and a missing position are reported.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Xunit;

namespace EVVEVAN.Redesign.PsdbService.Service.Tests
{
    public class MediaConfigurationServiceTests : IDisposable
    {
        private readonly MediaConfigurationService _service = new MediaConfigurationService();
        private readonly List<string> _files = new List<string>();

        public void Dispose()
        {
            // File.Delete does not throw for a path that is already gone.
            _files.ForEach(File.Delete);
        }

        [Fact]
        public void ConfigurationReadsEveryValueOfItsElement()
        {
            // The first element sets every attribute and child. The second sets only position and
            // slug, so its unset values are expected to be null. The endDay value is lowercase and
            // is still expected to come back as Friday.
            var path = PsdbServiceTests.WriteConfiguration(
                "<Configuration position=\"4\" startDay=\"Monday\" startTime=\"06:00\" endDay=\"friday\" endTime=\"18:30\">" +
                "<Slug>news</Slug><AlternateTitle>The News</AlternateTitle><FilterTitle>Evening</FilterTitle>" +
                "<AnnoncedBroadcastTimeRange><Start>06:00</Start><End>09:00</End></AnnoncedBroadcastTimeRange></Configuration>" +
                "<Configuration position=\"5\"><Slug>sport</Slug></Configuration>", _files);

            var configurations = _service.GetMediaConfigurations(path).ToList();

            var first = configurations[0];
            Assert.Equal(new object[] { 4, "news", "The News", "Evening" }, new object[] { first.Position, first.Slug, first.AlternateTitle, first.FilterTitle });
            // Only the time of day of each range bound is compared, so the date part the parser
            // attaches does not matter.
            Assert.Equal(new[] { new TimeSpan(6, 0, 0), new TimeSpan(9, 0, 0) }, first.AnnouncedBroadcastRange.Select(d => d.TimeOfDay));
            // startDay and startTime become a concrete date and time. For Monday at 06:00, that is
            // the next Monday, or today if today is Monday, at 06:00, within six days of today.
            Assert.Equal(DayOfWeek.Monday, first.Start.Value.DayOfWeek);
            Assert.Equal(new TimeSpan(6, 0, 0), first.Start.Value.TimeOfDay);
            Assert.InRange(first.Start.Value.Date, DateTime.Today, DateTime.Today.AddDays(6));
            Assert.Equal(DayOfWeek.Friday, first.End.Value.DayOfWeek);
            Assert.Equal(new TimeSpan(18, 30, 0), first.End.Value.TimeOfDay);
            var second = configurations[1];
            Assert.Equal(5, second.Position);
            Assert.Null(second.Start);
            Assert.Null(second.End);
            Assert.Null(second.AlternateTitle);
            Assert.Null(second.AnnouncedBroadcastRange);
        }

        [Fact]
        public void ConfigurationErrorsAreReported()
        {
            // An empty path fails immediately at the call.
            Assert.Throws<ArgumentNullException>(() => _service.GetMediaConfigurations(""));
            // A root holding no Configuration element fails at the call with
            // ConfigurationErrorsException.
            Assert.Throws<ConfigurationErrorsException>(() => _service.GetMediaConfigurations(PsdbServiceTests.WriteConfiguration("<Other />", _files)));
            // A Configuration without a position does not fail at the call. The
            // ArgumentNullException appears only when ToList enumerates the result, so the
            // configurations are read lazily.
            var noPosition = _service.GetMediaConfigurations(PsdbServiceTests.WriteConfiguration("<Configuration><Slug>news</Slug></Configuration>", _files));
            Assert.Throws<ArgumentNullException>(() => noPosition.ToList());
        }
    }
}

/*
 * Each test fills a fresh in-memory repository through AddSeries and AddCard, calls one
 * PsdbService method and asserts the episodes it expects. A bundle is titled "<slug> title", has
 * Urn "urn:<slug>" and has one Image asset. A card is titled the same way, has its media asset at
 * "/media/<slug>", one broadcast on its primary channel and usually a MemberOf relation pointing
 * at the series Urn. Configuration files are written to the temp folder, and Dispose deletes them.
 * Most broadcast times are placed relative to Date so the expected order of cards can be read off
 * the hour offsets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVVEVAN.Common.LinqToMU.Models;
using EVVEVAN.Redesign.PsdbService.Service.Model;
using Xunit;

namespace EVVEVAN.Redesign.PsdbService.Service.Tests
{
    /// <summary>
    /// Every PsdbService test is in this class: the service sets up AutoMapper's static
    /// configuration in its constructor, and xunit runs one class's tests one after another.
    /// </summary>
    public class PsdbServiceTests : IDisposable
    {
        private const string Tv1 = "tv/channel/tv1";
        private const string P1 = "radio/channel/p1";
        private const string P4 = "radio/channel/p4";
        /// <summary>
        /// This fixed reference time has DateTimeKind.Unspecified. Tests offset broadcasts from it
        /// and pass it to the dated service methods.
        /// </summary>
        private static readonly DateTime Date = new DateTime(2026, 3, 10, 20, 0, 0);

        /// <summary>
        /// xunit creates this class anew for every test, so each test starts with an empty
        /// repository.
        /// </summary>
        private readonly PsdbRepository _repository = new PsdbRepository();
        private readonly PsdbService _service;
        private readonly List<string> _files = new List<string>();

        public PsdbServiceTests()
        {
            // The service holds the same repository instance, so cards a test adds after
            // construction are visible to its queries.
            _service = new PsdbService(_repository, new MediaConfigurationService());
        }

        public void Dispose()
        {
            _files.ForEach(File.Delete);
        }

        [Fact]
        public void SpotListsGiveTheirCardsAsTvOrRadioEpisodes()
        {
            // The TV card is one hour older than Date and the radio card two hours older, so the
            // expected order is also newest first.
            AddCard("tv-spot", "spots", "VideoResource", Tv1, Date.AddHours(-1), "/img/tv-spot");
            AddCard("radio-spot", "spots", "AudioResource", P1, Date.AddHours(-2), "/img/radio-spot");

            var episodes = _service.GetTvRadioSpots("spots").ToList();

            Assert.Equal(new[] { "tv-spot title", "radio-spot title" }, episodes.Select(e => e.Title));
            Assert.Equal(new[] { "tv-spot", "radio-spot" }, episodes.Select(e => e.Slug));
            // The media type is expected to follow the card's asset kind: VideoResource gives Tv
            // and AudioResource gives Radio.
            Assert.Equal(new[] { MediaType.Tv, MediaType.Radio }, episodes.Select(e => e.MediaType));
            Assert.Equal(new[] { "/img/tv-spot", "/img/radio-spot" }, episodes.Select(e => e.ImageUrl));
            Assert.Equal(new DateTime?[] { Date.AddHours(-1), Date.AddHours(-2) }, episodes.Select(e => e.BroadcastTime));
            // The series slug comes from the card's Series relation, which AddCard sets to
            // "spots".
            Assert.Equal("spots", episodes[0].ProgramSeriesSlug);
            // The repository's spotlist query ignores the resource type, so the TV query and the
            // radio query are each expected to return both cards.
            Assert.Equal(2, _service.GetTvSpots("spots").Count());
            Assert.Equal(2, _service.GetRadioSpots("spots").Count());
        }

        [Fact]
        public void LatestEpisodesByGenreTakeTheirSeriesFromTheMemberOfBundle()
        {
            // Only "talk" has a bundle. The "tv-talk" and "removed" relations point at series that
            // do not exist as bundles.
            AddSeries("talk", ChannelType.Radio, "/img/talk");
            // Genre is set on the returned card after it is added, which works because the
            // repository holds the same object.
            AddCard("own-image", "talk", "AudioResource", P1, Date.AddHours(-1), "/img/own").Genre = "debate";
            // This card has no Image asset, so its image is expected to come from the series
            // bundle ("/img/talk").
            AddCard("no-image", "talk", "AudioResource", P1, Date.AddHours(-2)).Genre = "debate";
            AddCard("other-genre", "talk", "AudioResource", P1, Date).Genre = "music";
            // The repository matches the asked kind against asset kinds by prefix, so this
            // VideoResource card is left out of the AudioResource query.
            AddCard("tv-debate", "tv-talk", "VideoResource", Tv1, Date).Genre = "debate";
            AddCard("orphan", "removed", "AudioResource", P1, Date).Genre = "orphaned";

            var episodes = _service.GetLatestEpisodeByGenre("debate", AssetType.AudioResource, 10).ToList();

            // The order is newest first: "own-image" is one hour older than Date and "no-image"
            // two hours older. "other-genre" is expected to be excluded by its genre.
            Assert.Equal(new[] { "own-image", "no-image" }, episodes.Select(e => e.Slug));
            Assert.Equal(new[] { "/img/own", "/img/talk" }, episodes.Select(e => e.ImageUrl));
            Assert.All(episodes, e => Assert.Equal(MediaType.Radio, e.MediaType));
            Assert.All(episodes, e => Assert.Equal("talk", e.ProgramSeriesSlug));
            Assert.All(episodes, e => Assert.Equal("urn:talk", e.ProgramSeriesUrn));
            // Here the resource URI is the card's media asset URI. The TV front and hourly news
            // tests expect the "/mu/programcard/expanded/" form instead.
            Assert.Equal("/media/own-image", episodes[0].ResourceHandlerUri);
            // A genre made only of whitespace is expected to be rejected like a null one.
            Assert.Throws<ArgumentNullException>(() => _service.GetLatestEpisodeByGenre(" ", AssetType.AudioResource, 10).ToList());
            var video = _service.GetLatestEpisodeByGenre("debate", AssetType.VideoResource, 10).Single();
            Assert.Equal(new object[] { "tv-debate", MediaType.Tv }, new object[] { video.Slug, video.MediaType });
            // With no bundle for its series, the card is still returned, and its series slug is
            // taken from the relation.
            Assert.Equal("removed", _service.GetLatestEpisodeByGenre("orphaned", AssetType.AudioResource, 10).Single().ProgramSeriesSlug);
        }

        [Fact]
        public void TvFrontGivesOneEpisodePerPositionFromTheConfigurationFile()
        {
            AddSeries("news", ChannelType.Tv, "/img/news");
            AddSeries("sport", ChannelType.Tv, "/img/sport");
            // The TV front method takes no date, so the news cards are placed relative to
            // DateTime.Now. "news-new" (-6h) is newer than "news-old" (-30h).
            AddCard("news-old", "news", "VideoResource", Tv1, DateTime.Now.AddHours(-30));
            AddCard("news-new", "news", "VideoResource", Tv1, DateTime.Now.AddHours(-6), "/img/own");
            // Position 2 restricts sport to announced times between 06:00 and 09:00.
            // "sport-morning" at 07:30 fits, while "sport-evening" at 20:00 does not, even though
            // it is newer.
            AddCard("sport-morning", "sport", "VideoResource", Tv1, new DateTime(2026, 3, 9, 7, 30, 0));
            AddCard("sport-evening", "sport", "VideoResource", Tv1, new DateTime(2026, 3, 10, 20, 0, 0));
            // The file lists position 2 before position 1. Position 3 names a series with no
            // bundle, so it is expected to be dropped.
            var path = WriteConfiguration(
                "<Configuration position=\"2\"><Slug>sport</Slug>" +
                "<AnnoncedBroadcastTimeRange><Start>06:00</Start><End>09:00</End></AnnoncedBroadcastTimeRange></Configuration>" +
                "<Configuration position=\"1\"><Slug>news</Slug><AlternateTitle>The News</AlternateTitle></Configuration>" +
                "<Configuration position=\"3\"><Slug>gone</Slug></Configuration>");

            var episodes = _service.GetCurrentLatestEpisodeInProgramSeriesForTv(path);

            // The result is expected in position order, not file order.
            Assert.Equal(new[] { 1, 2 }, episodes.Select(e => e.Position));
            Assert.Equal(new[] { "news-new", "sport-morning" }, episodes.Select(e => e.Slug));
            // AlternateTitle replaces the title when it is set. Otherwise the series bundle title
            // ("sport title") is used.
            Assert.Equal(new[] { "The News", "sport title" }, episodes.Select(e => e.Title));
            // The TV front is expected to use the series bundle's image even where the card has
            // its own ("/img/own").
            Assert.Equal(new[] { "/img/news", "/img/sport" }, episodes.Select(e => e.ImageUrl));
            Assert.Equal("/mu/programcard/expanded/news-new", episodes[0].ResourceHandlerUri);
        }

        [Fact]
        public void DatedTvFrontTakesItsConfigurationsAndTitleFilteredVideoCardsByItsDate()
        {
            AddSeries("news", ChannelType.Tv, "/img/news");
            AddSeries("sport", ChannelType.Tv, "/img/sport");
            // This is the only card that matches all of video, the "news" series, a title
            // containing "Evening" and a time no later than Date.
            AddCard("evening-inside", "news", "VideoResource", Tv1, Date.AddHours(-70)).Title = "Evening news";
            // This card is excluded because it is audio.
            AddCard("evening-radio", "news", "AudioResource", P1, Date.AddHours(-2)).Title = "Evening news";
            AddCard("sport", "sport", "VideoResource", Tv1, Date);
            // This card is excluded because it is broadcast after Date.
            AddCard("evening-after", "news", "VideoResource", Tv1, Date.AddHours(1)).Title = "Evening news";
            // This card is excluded because its title lacks "Evening". The title match is
            // case-sensitive in this repository's slug-and-title query.
            AddCard("morning", "news", "VideoResource", Tv1, Date.AddHours(-1)).Title = "Morning news";
            var path = WriteConfiguration("<Configuration position=\"1\"><Slug>news</Slug><FilterTitle>Evening</FilterTitle></Configuration>");

            Assert.Equal("evening-inside", _service.GetLatestEpisodeInProgramSeriesForTv(Date, path).Single().Slug);
            // Eighty hours before Date, every matching card still lies in the future, so the
            // result is expected to be empty.
            Assert.Empty(_service.GetLatestEpisodeInProgramSeriesForTv(Date.AddHours(-80), path));

            // Position 1 has a configuration for today and one for tomorrow, and none undated.
            var today = DateTime.Today.DayOfWeek;
            var tomorrow = DateTime.Today.AddDays(1).DayOfWeek;
            path = WriteConfiguration(
                "<Configuration position=\"1\" startDay=\"" + today + "\" startTime=\"00:00\" endDay=\"" + today + "\" endTime=\"23:00\"><Slug>news</Slug></Configuration>" +
                "<Configuration position=\"1\" startDay=\"" + tomorrow + "\" startTime=\"00:00\" endDay=\"" + tomorrow + "\" endTime=\"23:00\"><Slug>sport</Slug></Configuration>" +
                "<Configuration position=\"2\"><Slug>news</Slug></Configuration>");

            // At noon tomorrow, today's configuration (ending today at 23:00) has ended. Position
            // 1 therefore uses tomorrow's, with "sport", and undated position 2 gives "news".
            Assert.Equal(new[] { "sport", "news" }, _service.GetLatestEpisodeInProgramSeriesForTv(DateTime.Today.AddDays(1).AddHours(12), path).Select(e => e.ProgramSeriesSlug));
            // Three days ahead, neither dated configuration covers the time and position 1 has no
            // undated fallback. Only position 2 remains.
            Assert.Equal(new[] { 2 }, _service.GetLatestEpisodeInProgramSeriesForTv(DateTime.Today.AddDays(3).AddHours(12), path).Select(e => e.Position));
        }

        [Fact]
        public void TvFrontOfSeriesThatNoLongerExistIsNull()
        {
            var path = WriteConfiguration("<Configuration position=\"1\"><Slug>gone</Slug></Configuration>");

            // When no configured series exists, the expected result is null, not an empty list.
            Assert.Null(_service.GetLatestEpisodeInProgramSeriesForTv(Date, path));
        }

        [Fact]
        public void LatestEpisodeInProgramSeriesIsTheNewestCardOfEachSeries()
        {
            AddSeries("a", ChannelType.Tv, "/img/a");
            AddSeries("b", ChannelType.Tv, "/img/b");
            AddCard("a-old", "a", "VideoResource", Tv1, Date.AddHours(-5), "/img/a-old");
            AddCard("a-new", "a", "VideoResource", Tv1, Date.AddHours(-3), "/img/a-new");
            AddCard("b-only", "b", "VideoResource", Tv1, Date.AddHours(-1));
            AddSeries("c", ChannelType.Tv, "/img/c");
            // Clearing the broadcasts leaves this card with no broadcast time. The test expects
            // series "c" to be left out of the results.
            AddCard("c-unbroadcast", "c", "VideoResource", Tv1, Date).Broadcasts.Clear();
            var slugs = new List<string> { "a", "b", "c", "gone" };

            // The two calls differ only in where the title comes from: the series bundle or the
            // newest card.
            var fromBundle = _service.GetLatestEpisodeInProgramSeries(slugs, AssetType.VideoResource, TitleFrom.Bundle);
            var fromCard = _service.GetLatestEpisodeInProgramSeries(slugs, AssetType.VideoResource, TitleFrom.ProgramCard);

            // Series are expected newest first across series: "b-only" (-1h) comes before "a-new"
            // (-3h, the newer of the two "a" cards). Series "c" and "gone" are expected to be
            // absent.
            Assert.Equal(new[] { "b-only", "a-new" }, fromBundle.Select(e => e.Slug));
            Assert.Equal(new[] { "b title", "a title" }, fromBundle.Select(e => e.Title));
            Assert.Equal(new[] { "b-only title", "a-new title" }, fromCard.Select(e => e.Title));
            // Here a card's own image wins ("/img/a-new"). A card without one falls back to its
            // bundle's image ("/img/b").
            Assert.Equal(new[] { "/img/b", "/img/a-new" }, fromBundle.Select(e => e.ImageUrl));
            // A list naming only missing series gives an empty result.
            Assert.Empty(_service.GetLatestEpisodeInProgramSeries(new List<string> { "gone" }, AssetType.VideoResource, TitleFrom.Bundle));
            // A null or empty slug list gives null.
            Assert.Null(_service.GetLatestEpisodeInProgramSeries(null, AssetType.VideoResource, TitleFrom.Bundle));
            Assert.Null(_service.GetLatestEpisodeInProgramSeries(new List<string>(), AssetType.VideoResource, TitleFrom.Bundle));
        }

        [Fact]
        public void MostRecentEpisodesArePagedPerSeriesInTheCallersOrder()
        {
            AddSeries("a", ChannelType.Tv, "/img/a");
            AddSeries("b", ChannelType.Tv, "/img/b");
            // Both series get cards 1, 2 and 3 hours before Date. Card "a1" is the newest of
            // series "a" and "a3" the oldest.
            for (var i = 1; i <= 3; i++)
            {
                AddCard("a" + i, "a", "VideoResource", Tv1, Date.AddHours(-i));
                AddCard("b" + i, "b", "VideoResource", Tv1, Date.AddHours(-i));
            }
            // An empty value keeps the bundle's title, and a non-empty value replaces it. "gone"
            // has no bundle and is expected to be dropped.
            var configurations = new Dictionary<string, string> { { "b", "" }, { "a", "Configured A" }, { "gone", "" } };

            // Both paging numbers are 1, so each series is expected to skip its newest card and
            // return the next one.
            var series = _service.GetMostRecentEpisodesInProgramSeries(configurations, AssetType.VideoResource, 1, 1).ToList();

            // Series come back in the caller's order (b, then a), not ordered by recency.
            Assert.Equal(new[] { "b", "a" }, series.Select(s => s.Key.Slug));
            Assert.Equal(new[] { "b title", "Configured A" }, series.Select(s => s.Key.Title));
            Assert.Equal(new[] { "b2", "a2" }, series.Select(s => s.Value.Single().Slug));
            Assert.Equal("/img/b", series[0].Value.Single().ImageUrl);
            // A null configuration map gives null.
            Assert.Null(_service.GetMostRecentEpisodesInProgramSeries(null, AssetType.VideoResource, 1, 0));
        }

        [Fact]
        public void RadioNewsPicksNationalAndRegionalEpisodesByChannel()
        {
            AddSeries("radio-news", ChannelType.Radio, "/img/radio-news");
            AddSeries("local-news", ChannelType.Radio, "/img/local-news");
            // "national-after" below is broadcast after Date, so only "national-9" is expected as
            // national news.
            AddCard("national-9", "radio-news", "AudioResource", P1, Date.AddHours(-2), "/img/own");
            AddCard("national-after", "radio-news", "AudioResource", P1, Date.AddHours(1));
            AddCard("local-10", "local-news", "AudioResource", P4, Date.AddHours(-1));
            _repository.RadioLocalNewsConfigurations["RADIOLocalNews"] = new RadioLocalNewsConfiguration
            {
                ChannelsAndNews =
                {
                    new ChannelAndNews { PrimaryChannel = P1, ProgramSeriesSlug = "radio-news" },
                    new ChannelAndNews { PrimaryChannel = P4, ProgramSeriesSlug = "local-news" }
                }
            };

            // The third part of the national argument is non-empty, and its episode is expected to
            // take the series bundle's image rather than its own "/img/own". The regional
            // argument's empty third part is expected to give an empty image URL. Its empty title
            // part keeps the card's title. The first part of each argument is expected as the
            // channel name.
            var radioNews = _service.GetLatestRadioNewsByDate("p1|National News|image", "p4||", Date);

            var national = radioNews.NationalRadioNews.Single();
            Assert.Equal(new[] { "national-9", "National News", "/img/radio-news", "p1" }, new[] { national.Slug, national.Title, national.ImageUrl, national.ChannelName });
            var regional = radioNews.RegionalRadioNews.Single();
            Assert.Equal(new[] { "local-10", "local-10 title", "", "p4" }, new[] { regional.Slug, regional.Title, regional.ImageUrl, regional.ChannelName });
            // An empty or null argument is rejected with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => _service.GetLatestRadioNews("", "p4||"));
            Assert.Throws<ArgumentNullException>(() => _service.GetLatestRadioNews("p1||", null));
            // A national argument with only two pipe-separated parts is expected to fail with
            // IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => _service.GetLatestRadioNewsByDate("p1|National News", "p4||", Date));
        }

        [Fact]
        public void HourlyNewsLeavesOutExcludedSeriesAndKeepsCardsWithoutRelations()
        {
            AddCard("kept", "hourly", "AudioResource", P1, Date.AddHours(-1));
            // This card belongs to the excluded "sport" series.
            AddCard("excluded", "sport", "AudioResource", P1, Date.AddHours(-2));
            // A null series slug makes AddCard add no relation. The test expects such a card to be
            // kept, not filtered out.
            AddCard("no-relations", null, "AudioResource", P1, Date.AddHours(-3), "/img/no-relations");
            // This card is broadcast on P4, so the query for P1 is expected to leave it out.
            AddCard("other-channel", "hourly", "AudioResource", P4, Date);

            var episodes = _service.GetHourlyNews(P1, new List<string> { "sport" });

            // Kept cards come newest first: "kept" (-1h) then "no-relations" (-3h).
            Assert.Equal(new[] { "kept", "no-relations" }, episodes.Select(e => e.Slug));
            Assert.Equal(new DateTime?[] { Date.AddHours(-1), Date.AddHours(-3) }, episodes.Select(e => e.BroadcastTime));
            Assert.Equal("/img/no-relations", episodes[1].ImageUrl);
            Assert.Equal("/mu/programcard/expanded/kept", episodes[0].ResourceHandlerUri);
            // An empty channel is rejected by the call itself, since nothing here enumerates the
            // result.
            Assert.Throws<ArgumentNullException>(() => _service.GetHourlyNews("", new List<string>()));
        }

        [Fact]
        public void ProgramCardSlugsOfABundleTakeLimitAndOffset()
        {
            // All cards share one broadcast time. The repository's bundle-slug query keeps
            // insertion order, and the expected slugs follow that order.
            AddCard("first", "a", "VideoResource", Tv1, Date);
            AddCard("second", "a", "VideoResource", Tv1, Date);
            AddCard("third", "a", "VideoResource", Tv1, Date);
            AddCard("elsewhere", "b", "VideoResource", Tv1, Date);

            Assert.Equal(new[] { "first", "second", "third" }, _service.GetProgamCardsByBundleSlug("a", null, null));
            // With both paging numbers set to 1, the first card is skipped and one card is taken,
            // giving "second".
            Assert.Equal(new[] { "second" }, _service.GetProgamCardsByBundleSlug("a", 1, 1));
        }

        /// <summary>
        /// Used by this class and by MediaConfigurationServiceTests. The Guid file name keeps files
        /// from different tests apart, and the path is added to the caller's list so its Dispose
        /// deletes the file.
        /// </summary>
        internal static string WriteConfiguration(string configurations, List<string> files)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(path, "<Configurations>" + configurations + "</Configurations>");
            files.Add(path);
            return path;
        }

        private string WriteConfiguration(string configurations)
        {
            return WriteConfiguration(configurations, _files);
        }

        /// <summary>
        /// The Urn "urn:&lt;slug&gt;" equals the Urn that AddCard puts on a card's MemberOf
        /// relation, so a card's series bundle can be found by URN. The title "&lt;slug&gt; title"
        /// is what tests expect when no alternate title applies.
        /// </summary>
        private void AddSeries(string slug, ChannelType channelType, string image)
        {
            _repository.Bundles.Add(new Bundle
            {
                Title = slug + " title",
                Slug = slug,
                Urn = "urn:" + slug,
                ChannelType = channelType,
                Assets = { new Asset { Kind = "Image", Uri = image } }
            });
        }

        /// <summary>
        /// The card is returned so a test can change its Genre or Title or clear its Broadcasts
        /// after adding it. The repository holds the same object, so those changes show in later
        /// queries.
        /// </summary>
        private ProgramCard AddCard(string slug, string seriesSlug, string kind, string channel, DateTime start, string image = null)
        {
            var programCard = new ProgramCard
            {
                Title = slug + " title",
                Slug = slug,
                Urn = "urn:" + slug,
                PrimaryChannel = channel,
                Assets = { new Asset { Kind = kind, Uri = "/media/" + slug } },
                Broadcasts = { new Broadcast { Channel = channel, AnnouncedStartTime = start } }
            };
            if (seriesSlug != null)
                programCard.Relations.Add(new Relation { Kind = "MemberOf", BundleType = BundleType.Series, Slug = seriesSlug, Urn = "urn:" + seriesSlug });
            // The optional Image asset is added after the media asset, so the media asset stays
            // first in Assets.
            if (image != null)
                programCard.Assets.Add(new Asset { Kind = "Image", Uri = image });
            _repository.ProgramCards.Add(programCard);
            return programCard;
        }
    }
}

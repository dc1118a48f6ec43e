/*
 * Builds an in-memory repository with four series bundles, five program cards broadcast a few
 * hours before now and one radio local-news configuration, then hands it to the service. It prints
 * the TV front read from NewsTvConfig.xml and the latest national and regional radio news.
 * AddSeries and AddCard build URNs the same way, so a card's MemberOf relation URN equals its
 * series bundle's Urn. AddCard also gives each card its one broadcast on its primary channel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVEVAN.Common.LinqToMU.Models;
using EVVEVAN.Redesign.PsdbService.Service;
using EVVEVAN.Redesign.PsdbService.Service.Model;

namespace EVVEVAN.Redesign.PsdbService.Example
{
    /// <summary>
    /// Fills the in-memory stand-in repository with a few TV and radio series and episodes, then
    /// asks the service for the configured TV front and the latest radio news.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Each channel is used both as a card's primary channel and as its broadcast channel. The
        /// radio configuration below pairs P1 and P4 with the radio series.
        /// </summary>
        private const string Tv1 = "tv/channel/tv1";
        private const string P1 = "radio/channel/p1";
        private const string P4 = "radio/channel/p4";

        public static void Main()
        {
            var repository = new PsdbRepository();
            AddSeries(repository, "tv-news", "News", ChannelType.Tv);
            AddSeries(repository, "tv-sport", "Sport", ChannelType.Tv);
            AddSeries(repository, "radio-news", "Radio News", ChannelType.Radio);
            AddSeries(repository, "radio-local-news", "Local News", ChannelType.Radio);
            // The last argument is added to DateTime.Now as hours. For example, -30 puts
            // "news-monday" 30 hours in the past and -6 puts "news-tuesday" 6 hours in the past,
            // so "news-tuesday" is the newer card of its series.
            AddCard(repository, "news-monday", "News Monday", "tv-news", "VideoResource", Tv1, -30);
            AddCard(repository, "news-tuesday", "News Tuesday", "tv-news", "VideoResource", Tv1, -6);
            AddCard(repository, "sport-tuesday", "Sport Tuesday", "tv-sport", "VideoResource", Tv1, -4);
            AddCard(repository, "radio-news-9", "Radio News 9:00", "radio-news", "AudioResource", P1, -2);
            AddCard(repository, "local-news-10", "Local News 10:00", "radio-local-news", "AudioResource", P4, -1);
            // Registered under the same name and with the same channel-to-series pairing that the
            // radio news test sets up.
            repository.RadioLocalNewsConfigurations["RADIOLocalNews"] = new RadioLocalNewsConfiguration
            {
                ChannelsAndNews =
                {
                    new ChannelAndNews { PrimaryChannel = P1, ProgramSeriesSlug = "radio-news" },
                    new ChannelAndNews { PrimaryChannel = P4, ProgramSeriesSlug = "radio-local-news" }
                }
            };

            // Inside the namespace EVVEVAN.Redesign.PsdbService.Example, a bare PsdbService
            // resolves to the namespace EVVEVAN.Redesign.PsdbService. The class therefore has to
            // be reached through Service.
            var service = new Service.PsdbService(repository, new MediaConfigurationService());

            Console.WriteLine("TV front:");
            // The configuration file is looked up beside the application's base directory, not the
            // current working directory.
            Print(service.GetCurrentLatestEpisodeInProgramSeriesForTv(Path.Combine(AppContext.BaseDirectory, "NewsTvConfig.xml")));

            // Each argument is a pipe-separated string of three parts. The tests expect the middle
            // part to be the title given to national episodes and an empty middle part to keep the
            // card's own title. They also expect a string with fewer than three parts to throw
            // IndexOutOfRangeException.
            var radioNews = service.GetLatestRadioNews("p1|National News|image", "p4||image");
            Console.WriteLine("National radio news:");
            Print(radioNews.NationalRadioNews);
            Console.WriteLine("Regional radio news:");
            Print(radioNews.RegionalRadioNews);
        }

        private static void AddSeries(PsdbRepository repository, string slug, string title, ChannelType channelType)
        {
            repository.Bundles.Add(new Bundle
            {
                Title = title,
                Slug = slug,
                Urn = "urn:bundle:" + slug,
                ChannelType = channelType,
                Assets = { new Asset { Kind = "Image", Uri = "/images/" + slug + ".jpg" } }
            });
        }

        /// <summary>
        /// The card gets one asset of resourceKind and one MemberOf series relation. It also gets
        /// one broadcast on channel, which is also its primary channel, so
        /// PrimaryBroadcastStartTime returns that time. Cards built here carry no Image asset.
        /// </summary>
        private static void AddCard(PsdbRepository repository, string slug, string title, string seriesSlug, string resourceKind, string channel, int hoursAgo)
        {
            repository.ProgramCards.Add(new ProgramCard
            {
                Title = title,
                Slug = slug,
                Urn = "urn:card:" + slug,
                PrimaryChannel = channel,
                Assets = { new Asset { Kind = resourceKind, Uri = "/media/" + slug } },
                Relations = { new Relation { Kind = "MemberOf", BundleType = BundleType.Series, Slug = seriesSlug, Urn = "urn:bundle:" + seriesSlug } },
                Broadcasts = { new Broadcast { Channel = channel, AnnouncedStartTime = DateTime.Now.AddHours(hoursAgo) } }
            });
        }

        /// <summary>
        /// The "g" format prints the short date and time, and a null BroadcastTime prints as an
        /// empty field.
        /// </summary>
        private static void Print(IEnumerable<ProgramEpisode> episodes)
        {
            foreach (var episode in episodes)
                Console.WriteLine("  {0} | {1} | {2} | {3:g}", episode.Title, episode.Slug, episode.ImageUrl, episode.BroadcastTime);
        }
    }
}

// Stand-in for the maker's PSDB repository: an in-memory programme database that its caller fills
// with bundles, program cards and named radio local-news configurations. The bool arguments select
// nothing here, nor does the ResourceType but in the genre and slug-and-title queries, where it
// picks the cards' asset kind; the method names say what else selects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVVEVAN.Common.LinqToMU.Models
{
    public class PsdbRepository : IPsdbRepository
    {
        public List<Bundle> Bundles { get; } = new List<Bundle>();
        public List<ProgramCard> ProgramCards { get; } = new List<ProgramCard>();
        public Dictionary<string, RadioLocalNewsConfiguration> RadioLocalNewsConfigurations { get; } = new Dictionary<string, RadioLocalNewsConfiguration>();

        public IEnumerable<ProgramCard> GetProgramCardsByGenre(string genre, ResourceType resourceType, int limit)
        {
            return Newest(ProgramCards.Where(c => c.Genre == genre && HasAsset(c, resourceType.ToString()))).Take(limit);
        }

        public Bundle GetBundleFromBundleUrn(string bundleUrn)
        {
            return Bundles.FirstOrDefault(b => b.Urn == bundleUrn);
        }

        public IEnumerable<ProgramData> GetLatestProgramCardsFromSpotlist(string spotlistSlug, ResourceType resourceType, bool published)
        {
            return RelatedTo(spotlistSlug).Select(c => new ProgramData
            {
                Title = c.Title,
                Slug = c.Slug,
                ImageUrl = c.Assets.Where(a => a.Kind == "Image").Select(a => a.Uri).FirstOrDefault(),
                ProgramSeriesSlug = c.Relations.Where(r => r.BundleType == BundleType.Series).Select(r => r.Slug).FirstOrDefault(),
                BroadcastTime = c.PrimaryBroadcastStartTime,
                MediaType = c.Assets.Select(a => a.Kind).FirstOrDefault(k => k == "VideoResource" || k == "AudioResource")
            });
        }

        public IEnumerable<Bundle> GetBundleFromSlug(string slug, bool published, ChannelType channelType)
        {
            return Bundles.Where(b => b.Slug == slug && b.ChannelType == channelType);
        }

        public IEnumerable<ProgramCard> GetProgramCardsBySlugAndTitle(ResourceType resourceType, string slug, string title, DateTime from, DateTime to)
        {
            return RelatedTo(slug).Where(c => HasAsset(c, resourceType.ToString()) && c.Title != null && c.Title.Contains(title) && BroadcastBetween(c, null, from, to));
        }

        public IEnumerable<ProgramCard> GetProgramCardsByRelationAndPublishedAssets(string assetKind, string relationUrn)
        {
            return ProgramCards.Where(c => c.Relations.Any(r => r.Urn == relationUrn) && HasAsset(c, assetKind));
        }

        public IEnumerable<ProgramCard> GetLatestProgramCardsFromBundle(string bundleSlug, string assetKind, int offset, int limit, bool published)
        {
            return Newest(RelatedTo(bundleSlug).Where(c => HasAsset(c, assetKind))).Skip(offset).Take(limit);
        }

        public RadioLocalNewsConfiguration GetRadioLocalNewsConfiguration(string name)
        {
            return RadioLocalNewsConfigurations.GetValueOrDefault(name);
        }

        public IEnumerable<ProgramCard> ProgramsByBroadcastChannelAndRelationslug(string channel, string relationSlug, ResourceType resourceType, DateTime from, DateTime to, int limit)
        {
            return Newest(RelatedTo(relationSlug).Where(c => BroadcastBetween(c, channel, from, to))).Take(limit);
        }

        public IEnumerable<ProgramCard> GetProgramCardByBundleSlug(string bundleSlug, int? limit, int? offset)
        {
            var programCards = RelatedTo(bundleSlug).Skip(offset ?? 0);
            return limit.HasValue ? programCards.Take(limit.Value) : programCards;
        }

        public IEnumerable<ProgramCard> GetHourlyNews(string channel)
        {
            return Newest(ProgramCards.Where(c => c.Broadcasts.Any(b => b.Channel == channel)));
        }

        private IEnumerable<ProgramCard> RelatedTo(string slug)
        {
            return ProgramCards.Where(c => c.Relations.Any(r => r.Slug == slug));
        }

        /// <summary>
        /// A kind asked for matches an asset whose Kind starts with it, so "Video" finds "VideoResource".
        /// </summary>
        private static bool HasAsset(ProgramCard programCard, string kind)
        {
            return programCard.Assets.Any(a => a.Kind != null && a.Kind.StartsWith(kind));
        }

        /// <summary>
        /// A null channel accepts a broadcast on any channel; both bounds are inclusive.
        /// </summary>
        private static bool BroadcastBetween(ProgramCard programCard, string channel, DateTime from, DateTime to)
        {
            return programCard.Broadcasts.Any(b => (channel == null || b.Channel == channel) && b.AnnouncedStartTime >= from && b.AnnouncedStartTime <= to);
        }

        private static IEnumerable<ProgramCard> Newest(IEnumerable<ProgramCard> programCards)
        {
            return programCards.OrderByDescending(c => c.PrimaryBroadcastStartTime);
        }
    }
}

// Stand-in for the repository interface of the maker's EVVEVAN.Common.LinqToMU library, with the
// methods the service calls in the form it calls them.
using System;
using System.Collections.Generic;

namespace EVVEVAN.Common.LinqToMU.Models
{
    public interface IPsdbRepository
    {
        IEnumerable<ProgramCard> GetProgramCardsByGenre(string genre, ResourceType resourceType, int limit);
        Bundle GetBundleFromBundleUrn(string bundleUrn);
        IEnumerable<ProgramData> GetLatestProgramCardsFromSpotlist(string spotlistSlug, ResourceType resourceType, bool published);
        IEnumerable<Bundle> GetBundleFromSlug(string slug, bool published, ChannelType channelType);
        IEnumerable<ProgramCard> GetProgramCardsBySlugAndTitle(ResourceType resourceType, string slug, string title, DateTime from, DateTime to);
        IEnumerable<ProgramCard> GetProgramCardsByRelationAndPublishedAssets(string assetKind, string relationUrn);
        IEnumerable<ProgramCard> GetLatestProgramCardsFromBundle(string bundleSlug, string assetKind, int offset, int limit, bool published);
        RadioLocalNewsConfiguration GetRadioLocalNewsConfiguration(string name);
        IEnumerable<ProgramCard> ProgramsByBroadcastChannelAndRelationslug(string channel, string relationSlug, ResourceType resourceType, DateTime from, DateTime to, int limit);
        IEnumerable<ProgramCard> GetProgramCardByBundleSlug(string bundleSlug, int? limit, int? offset);
        IEnumerable<ProgramCard> GetHourlyNews(string channel);
    }
}

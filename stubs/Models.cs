// Stand-in for the models of the maker's EVVEVAN.Common.LinqToMU library: only the members the
// service calls, plus a genre on the card and a channel type on the bundle for the in-memory queries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVVEVAN.Common.LinqToMU.Models
{
    public enum BundleType { Series }

    public enum ResourceType { Video, VideoResource, AudioResource }

    public enum ChannelType { Tv, Radio }

    public class Asset
    {
        public string Kind { get; set; }
        public string Uri { get; set; }
    }

    public class Relation
    {
        public string Kind { get; set; }
        public BundleType BundleType { get; set; }
        public string Slug { get; set; }
        public string Urn { get; set; }
    }

    public class Broadcast
    {
        public string Channel { get; set; }
        public DateTime AnnouncedStartTime { get; set; }
    }

    public class ProgramCard
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Slug { get; set; }
        public string Urn { get; set; }
        public string ProductionNumber { get; set; }
        public DateTime LastModified { get; set; }
        public string Genre { get; set; }
        public string PrimaryChannel { get; set; }
        public List<Asset> Assets { get; set; } = new List<Asset>();
        public List<Relation> Relations { get; set; } = new List<Relation>();
        public List<Broadcast> Broadcasts { get; set; } = new List<Broadcast>();

        /// <summary>
        /// The announced start of the broadcast on the primary channel, null when there is none.
        /// </summary>
        public DateTime? PrimaryBroadcastStartTime
        {
            get { return Broadcasts.Where(b => b.Channel == PrimaryChannel).Select(b => (DateTime?)b.AnnouncedStartTime).FirstOrDefault(); }
        }
    }

    public class Bundle
    {
        public string Title { get; set; }
        public string Urn { get; set; }
        public string Slug { get; set; }
        public string SiteUrl { get; set; }
        public ChannelType ChannelType { get; set; }
        public List<Asset> Assets { get; set; } = new List<Asset>();
    }

    public class ProgramData
    {
        public string Title { get; set; }
        public string Slug { get; set; }
        public string ImageUrl { get; set; }
        public string ProgramSeriesSlug { get; set; }
        public DateTime? BroadcastTime { get; set; }
        public string MediaType { get; set; }
    }

    public class ChannelAndNews
    {
        public string PrimaryChannel { get; set; }
        public string ProgramSeriesSlug { get; set; }
    }

    public class RadioLocalNewsConfiguration
    {
        public List<ChannelAndNews> ChannelsAndNews { get; set; } = new List<ChannelAndNews>();
    }
}

/*
 * Builds episode and series view models from program cards and bundles that come from the
 * repository, and groups or sorts them for genre lists, spot lists, series overviews and radio
 * news. Both constructors check their dependencies and then call Init, which rebuilds the static
 * AutoMapper configuration that every public method relies on. A card usually becomes an episode
 * in two mapping steps. The caller sets Kind on the intermediate MapableProgramCard, and sometimes
 * PrimaryChannel, and the static helpers use those values to pick image, resource URI, broadcast
 * time and channel. The series methods fetch bundles by slug in parallel into concurrent
 * collections and drop the ones not found. They then pick cards per bundle and fill missing image,
 * series or title fields from that bundle.
 */
using System.Linq;
using AutoMapper;
using EVVEVAN.Common.LinqToMU.Models;
using EVVEVAN.Redesign.PsdbService.Service.Contract;
using EVVEVAN.Redesign.PsdbService.Service.Helpers;
using EVVEVAN.Redesign.PsdbService.Service.Model;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Configuration;
using System.Threading.Tasks;
using System;

namespace EVVEVAN.Redesign.PsdbService.Service
{
    [Serializable]
    public class PsdbService : IPsdbService
    {
        /// <summary>
        /// The only data source. Every card, bundle and configuration lookup below goes through it.
        /// </summary>
        private readonly IPsdbRepository _psdbRepository;
        /// <summary>
        /// Set only by the two-argument constructor and stays null with the other one.
        /// GetLatestEpisodeInProgramSeriesForTv and GetCurrentLatestEpisodeInProgramSeriesForTv
        /// read it, so callers of those need the two-argument constructor.
        /// </summary>
        private readonly IMediaConfigurationService _mediaConfigurationService;

        public PsdbService(IPsdbRepository psdbRepository)
        {
            if (psdbRepository == null)
                throw new ArgumentNullException("psdbRepository", "psdbRepository cannot be null.");
            _psdbRepository = psdbRepository;

            // The maps must exist before any Mapper.Map call in this class. Mapper is static, so
            // this replaces the configuration for the whole process and not only for this
            // instance.
            Init();
        }

        public PsdbService(IPsdbRepository psdbRepository, IMediaConfigurationService mediaConfigurationService)
        {
            if (psdbRepository == null)
                throw new ArgumentNullException("psdbRepository", "psdbRepository cannot be null.");
            if (mediaConfigurationService == null)
                throw new ArgumentNullException("mediaConfigurationService", "mediaConfigurationService cannot be null!");

            _psdbRepository = psdbRepository;
            _mediaConfigurationService = mediaConfigurationService;
            Init();
        }

        private void Init()
        {
            // Clears any configuration set up by an earlier instance, so that each construction
            // starts from exactly the maps defined below.
            Mapper.Reset();
            // Four maps. The MapableProgramCard to ProgramEpisode map takes the series slug and
            // urn from the first relation with BundleType Series, or empty strings, and parses
            // MediaType from the Kind description. It passes Kind to the image and resource
            // helpers. The ProgramCard to ProgramEpisode map fixes the kinds to "Image" and
            // "VideoResource" and takes its time from PrimaryBroadcastStartTime. The Bundle to
            // ProgramSeries map uses the first asset whose Kind is literally "Image".
            Mapper.Initialize(cfg => {
            // MapableProgramCard
            cfg.CreateMap<MapableProgramCard, ProgramEpisode>()
                .ForMember(a => a.Title, b => b.MapFrom(c => c.Title))
                .ForMember(a => a.Description, b => b.MapFrom(c => c.Description))
                .ForMember(a => a.Slug, b => b.MapFrom(c => c.Slug))
                .ForMember(a => a.Urn, b => b.MapFrom(c => c.Urn))
                .ForMember(a => a.ProgramSeriesSlug, b => b.MapFrom(c => c.Relations.FirstOrDefault(r => r.BundleType == BundleType.Series) != null
                                                                         ? c.Relations.FirstOrDefault(r => r.BundleType == BundleType.Series).Slug
                                                                         : string.Empty))
                .ForMember(a => a.ProgramSeriesUrn, b => b.MapFrom(c => c.Relations.FirstOrDefault(r => r.BundleType == BundleType.Series) != null
                                                                        ? c.Relations.FirstOrDefault(r => r.BundleType == BundleType.Series).Urn
                                                                        : string.Empty))
                .ForMember(a => a.MediaType, b => b.MapFrom(c => EnumHelpers.GetEnumValueFromDescription<MediaType>(c.Kind)))
                .ForMember(a => a.ImageUrl, b => b.MapFrom(c => MapImageUrl(c, c.Kind)))
                .ForMember(a => a.ResourceHandlerUri, b => b.MapFrom(c => MapResourceUri(c, c.Kind)))
                .ForMember(a => a.BroadcastTime, b => b.MapFrom(c => MapBroadcastTime(c)))
                .ForMember(a => a.ChannelName, b => b.MapFrom(c => MapChannelName(c)));

            // Mapping programcard to MapableProgramCard
            cfg.CreateMap<ProgramCard, MapableProgramCard>()
                .ForMember(a => a.Title, b => b.MapFrom(c => c.Title))
                .ForMember(a => a.Description, b => b.MapFrom(c => c.Description))
                .ForMember(a => a.Slug, b => b.MapFrom(c => c.Slug))
                .ForMember(a => a.Urn, b => b.MapFrom(c => c.Urn))
                .ForMember(a => a.ProductionNumber, b => b.MapFrom(c => c.ProductionNumber))
                .ForMember(a => a.LastModified, b => b.MapFrom(c => c.LastModified))
                .ForMember(a => a.Assets, b => b.MapFrom(c => c.Assets))
                .ForMember(a => a.Relations, b => b.MapFrom(c => c.Relations))
                .ForMember(a => a.Broadcasts, b => b.MapFrom(c => c.Broadcasts));

            // Mapping programcard to ProgramEpisode
            cfg.CreateMap<ProgramCard, ProgramEpisode>()
                .ForMember(a => a.Title, b => b.MapFrom(c => c.Title))
                .ForMember(a => a.Description, b => b.MapFrom(c => c.Description))
                .ForMember(a => a.Slug, b => b.MapFrom(c => c.Slug))
                .ForMember(a => a.Urn, b => b.MapFrom(c => c.Urn))
                .ForMember(a => a.ImageUrl, b => b.MapFrom(c => MapImageUrlNoBroadcast(c, "Image")))
                .ForMember(a => a.ResourceHandlerUri, b => b.MapFrom(c => MapResourceUri(c, "VideoResource")))
                .ForMember(a => a.BroadcastTime, b => b.MapFrom(c => c.PrimaryBroadcastStartTime));

            // Mapping bundle to programserie
            cfg.CreateMap<Bundle, ProgramSeries>()
                .ForMember(a => a.Title, b => b.MapFrom(c => c.Title))
                .ForMember(a => a.Urn, b => b.MapFrom(c => c.Urn))
                .ForMember(a => a.Slug, b => b.MapFrom(c => c.Slug))
                .ForMember(a => a.SiteUrl, b => b.MapFrom(c => c.SiteUrl))
                .ForMember(a => a.SeriesImageUrl, b => b.MapFrom(c => c.Assets.FirstOrDefault(asset =>
                                                            asset.Kind == "Image").Uri));
            });
        }

        /// <summary>
        /// Returns null when the card has no assets or no broadcasts, and an empty string when no
        /// asset has the given kind or no asset parses as an image. Otherwise it returns the Uri of
        /// the first image asset. The kind only gates the result and never picks the returned
        /// asset. For example, with kind "VideoResource", assets [VideoResource, Image] and one
        /// broadcast give the image Uri, while assets [Image] alone give an empty string. Callers
        /// treat null and empty alike through IsNullOrEmpty.
        /// </summary>
        private static string MapImageUrl(ProgramCard programCard, string kind)
        {
            if (programCard.Assets != null && programCard.Assets.Any() && programCard.Broadcasts != null && programCard.Broadcasts.Any())
            {
                if (programCard.Assets.FirstOrDefault(a => a.Kind == kind) == null || programCard.Assets.FirstOrDefault(a => EnumHelpers.ParseAssetType(a.Kind) == AssetType.Image) == null)
                {
                    return string.Empty;
                }

                return programCard.Assets.First(a => EnumHelpers.ParseAssetType(a.Kind) == AssetType.Image).Uri;
            }
            return null;
        }

        /// <summary>
        /// Same rules as MapImageUrl except that broadcasts are not required. Its map calls it with
        /// "Image", so a card needs an asset whose Kind string is exactly "Image" and also an asset
        /// that ParseAssetType reads as an image.
        /// </summary>
        private static string MapImageUrlNoBroadcast(ProgramCard programCard, string kind)
        {
            if (programCard.Assets != null && programCard.Assets.Any())
            {
                if (programCard.Assets.FirstOrDefault(a => a.Kind == kind) == null || programCard.Assets.FirstOrDefault(a => EnumHelpers.ParseAssetType(a.Kind) == AssetType.Image) == null)
                {
                    return string.Empty;
                }

                return programCard.Assets.First(a => EnumHelpers.ParseAssetType(a.Kind) == AssetType.Image).Uri;
            }

            return null;
        }

        /// <summary>
        /// Finds the first broadcast whose Channel equals the card's PrimaryChannel by exact,
        /// case-sensitive comparison. It returns the last non-empty segment of that channel after
        /// splitting on '/', so "a/b/c/" gives "c". It returns an empty string when no broadcast
        /// matches.
        /// </summary>
        private static string MapChannelName(ProgramCard programCard)
        {
            var broadcast = programCard.Broadcasts.FirstOrDefault(x => string.Equals(x.Channel, programCard.PrimaryChannel));
            return broadcast != null ? broadcast.Channel.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries).LastOrDefault() : string.Empty;
        }

        /// <summary>
        /// Uses the same broadcast choice as MapChannelName, so both fields describe the same
        /// broadcast. The result is null when no broadcast is on the primary channel.
        /// </summary>
        private static DateTime? MapBroadcastTime(ProgramCard programCard)
        {
            var broadcast = programCard.Broadcasts.FirstOrDefault(x => string.Equals(x.Channel, programCard.PrimaryChannel));
            return broadcast == null ? (DateTime?)null : broadcast.AnnouncedStartTime;
        }

        /// <summary>
        /// For any kind other than "VideoResource" it returns the Uri of the first asset of that
        /// exact kind, or null. For "VideoResource" it ignores the assets and builds a path from
        /// the slug, so slug "abc" gives "/mu/programcard/expanded/abc". Callers that set Kind from
        /// AssetType.VideoResource.ToString("G") therefore get this path form.
        /// </summary>
        private static string MapResourceUri(ProgramCard programCard, string kind)
        {
            if (kind != "VideoResource")
            {
                return programCard.Assets.FirstOrDefault(a => a.Kind == kind) == null ? null : programCard.Assets.FirstOrDefault(a => a.Kind == kind).Uri;
            }

            return "/mu/programcard/expanded/" + programCard.Slug;
        }

        /// <summary>
        /// Gets the latest episodes by genre.
        /// 
        /// If there multiple bundles containing the programcard only the first bundle urn is taken.
        /// If the programcard doesn't have a image, the bundle image will be used
        /// </summary>
        /// <param name="genre">The genre to query for</param>
        /// <param name="mediaType">The media type</param>
        /// <param name="limit">Items to fetch and return</param>
        public IEnumerable<ProgramEpisode> GetLatestEpisodeByGenre(string genre, AssetType mediaType, int limit)
        {
            // This method is an iterator, so this check and the repository query run only when
            // enumeration starts, not at the call. Each new enumeration queries again.
            if (string.IsNullOrWhiteSpace(genre))
                throw new ArgumentNullException("genre", "genre cannot be null or empty!");

            // Only AudioResource selects audio cards. Every other media type queries video
            // resources.
            var programCards = _psdbRepository.GetProgramCardsByGenre(genre, mediaType == AssetType.AudioResource ? ResourceType.AudioResource : ResourceType.VideoResource, limit);
            foreach (var programCard in programCards)
            {
                var mapableProgramCard = Mapper.Map<MapableProgramCard>(programCard);
                // Kind carries the requested media type into the second map, where it drives
                // MediaType parsing, the image gate and the resource URI choice.
                mapableProgramCard.Kind = mediaType.ToString("G");
                var episode = Mapper.Map<ProgramEpisode>(mapableProgramCard);
                if (episode != null)
                {
                    // Only the first "MemberOf" relation supplies the series. Episodes without one,
                    // or whose bundle was removed, keep the slug and urn taken from their Series
                    // relation, or empty strings.
                    var relation = programCard.Relations.FirstOrDefault(r => r.Kind == "MemberOf");
                    // One bundle lookup per card that has a MemberOf relation. A null result
                    // leaves the episode as mapped.
                    var bundle = relation != null ? _psdbRepository.GetBundleFromBundleUrn(relation.Urn) : null;
                    if (bundle != null)
                    {
                        // The card's own image wins. The bundle's first image asset is used only
                        // when the mapped image is null or empty, and the result becomes an empty
                        // string if the bundle has none.
                        if (string.IsNullOrEmpty(episode.ImageUrl))
                        {
                            episode.ImageUrl = bundle.Assets == null || bundle.Assets.FirstOrDefault(
                                a => EnumHelpers.ParseAssetType(a.Kind) == AssetType.Image) == null
                                                   ? string.Empty :
                                                     bundle.Assets.First(
                                                         a => EnumHelpers.ParseAssetType(a.Kind) == AssetType.Image).
                                                         Uri;
                        }
                        // Overwrites the slug and urn from the Series relation with those of the
                        // MemberOf bundle, even when they differ.
                        episode.ProgramSeriesSlug = bundle.Slug;
                        episode.ProgramSeriesUrn = bundle.Urn;
                    }

                    // Episodes that map to null are skipped, so fewer than limit items can come
                    // back.
                    yield return episode;
                }
            }
        }

        /// <summary>
        /// Gets the latest tv radio spot episodes.
        /// </summary>
        /// <param name="tvRadioSpotListSlug">Slug for the list</param>
        public IEnumerable<ProgramEpisode> GetTvRadioSpots(string tvRadioSpotListSlug)
        {
            // Select is lazy: mapping runs on each enumeration, and a null item throws
            // ArgumentNullException at that point, not here. The three spot methods differ only in
            // the ResourceType they pass.
            var result = _psdbRepository.GetLatestProgramCardsFromSpotlist(tvRadioSpotListSlug, ResourceType.VideoResource, true).Select(MapProgramDataToProgramEpisode);
            return result;
        }

        /// <summary>
        /// Gets the latest tv spot episodes.
        /// </summary>
        /// <param name="tvSpotListSlug">Slug for the list</param>
        public IEnumerable<ProgramEpisode> GetTvSpots(string tvSpotListSlug)
        {
            // Passes ResourceType.Video, where the combined spot list passes
            // ResourceType.VideoResource.
            var result = _psdbRepository.GetLatestProgramCardsFromSpotlist(tvSpotListSlug, ResourceType.Video, true).Select(MapProgramDataToProgramEpisode);
            return result;
        }

        /// <summary>
        /// Gets the latest radio spot episodes.
        /// </summary>
        /// <param name="radioSpotListSlug">Slug for the list</param>
        public IEnumerable<ProgramEpisode> GetRadioSpots(string radioSpotListSlug)
        {
            // Items come back with MediaType Radio only if their MediaType string equals the
            // AudioResource name, as decided in MapProgramDataToProgramEpisode.
            var result = _psdbRepository.GetLatestProgramCardsFromSpotlist(radioSpotListSlug, ResourceType.AudioResource, true).Select(MapProgramDataToProgramEpisode);
            return result;
        }

        public List<ProgramEpisode> GetCurrentLatestEpisodeInProgramSeriesForTv(string configurationFileName)
        {
            // Uses local time, so the configuration windows and the 72-hour title search are
            // judged against the server clock.
            return GetLatestEpisodeInProgramSeriesForTv(DateTime.Now, configurationFileName);
        }
 
        /// <summary>
        /// Input is grouped by Position. A position with exactly one configuration always takes
        /// part. A position with several configurations uses the one whose Start and End enclose
        /// date, or else the one without dates. A position with several configurations
        /// where none has both dates, or where none encloses date and none is undated,
        /// contributes nothing.
        /// </summary>
        public List<ProgramEpisode> GetLatestEpisodeInProgramSeriesForTv(DateTime date, string configurationFileName)
        {
            // Materialised once so that the emptiness check and the grouping read the same items.
            var items = _mediaConfigurationService.GetMediaConfigurations(configurationFileName).ToList();
            // An empty configuration is treated as a setup error, not as an empty result.
            if (!items.Any())
                throw new ConfigurationErrorsException("NewsTvConfig.xml is not configured properly");

            // For example, a position with configurations A (days 1 to 10) and B (undated) yields
            // A on day 5 and B on day 15. Using a date exactly on day 1 or day 10 also yields B.
            var mediaConfigurations = items.GroupBy(m => m.Position);
            var uniqueMediaConfigurations = new List<MediaConfiguration>();
            foreach (var configurations in mediaConfigurations)
            {
                if (configurations.Count() == 1)
                {
                    uniqueMediaConfigurations.Add(configurations.First());
                }
                else if (configurations.Any() && configurations.Any(c => c.Start.HasValue && c.End.HasValue))
                {
                    // Both bounds are exclusive. A configuration starting exactly at date is not
                    // chosen.
                    uniqueMediaConfigurations.Add(configurations.FirstOrDefault(
                                                      c => (date > c.Start && date < c.End))
                                                  ?? configurations.FirstOrDefault(c => !c.Start.HasValue && !c.End.HasValue));
                }
            }
            // Drops the null added when a position had no enclosing and no undated configuration.
            uniqueMediaConfigurations.RemoveAll(item => item == null);

            var bundleBag = new ConcurrentBag<Bundle>();
            // One lookup per configuration, keeping only the first Tv bundle for its slug. Missing
            // bundles add null. ConcurrentBag does not keep insertion order, which is why bundles
            // are matched to configurations by slug further down.
            Parallel.ForEach(uniqueMediaConfigurations, n => bundleBag.Add(_psdbRepository.GetBundleFromSlug(n.Slug, true, ChannelType.Tv).FirstOrDefault()));
            
            var bundles = bundleBag.ToList();

            // Bundles could be null if some/all of them are removed in psdb.
            // When this happens we just remove the null item(s) from the list, so its not included in the search.
            bundles.RemoveAll(item => item == null);
            // Returns null, not an empty list, when none of the configured bundles exist.
            if (!bundles.Any()) return null;

            var videoNewsItems = new ConcurrentBag<ProgramEpisode>();
            // Each configuration is handled on its own thread, and results go into a concurrent
            // bag. Two configurations with the same slug share one bundle but can still produce
            // two episodes at different positions.
            Parallel.ForEach(uniqueMediaConfigurations, m =>
                                                            {
                                                                List<ProgramCard> programCards;
                                                                // A configuration whose bundle was not found is
                                                                // skipped, so its position is missing from the
                                                                // result.
                                                                var bundle = bundles.FirstOrDefault(c => c.Slug == m.Slug);

                                                                if (bundle == null)
                                                                    return;

                                                                // A title filter searches cards of the 72 hours before
                                                                // date by series slug and title. Without one, every card
                                                                // with published video assets related to the bundle
                                                                // is used.
                                                                if (!string.IsNullOrEmpty(m.FilterTitle))
                                                                {
                                                                    // The window runs from 72 hours before date up to
                                                                    // date. A date of noon on day 4 searches from noon
                                                                    // on day 1.
                                                                    programCards = _psdbRepository.GetProgramCardsBySlugAndTitle(ResourceType.Video, bundle.Slug, m.FilterTitle, date.AddHours(-72), date).ToList();
                                                                }
                                                                else
                                                                {
                                                                    // Relation lookup by bundle urn with no time window.
                                                                    programCards = _psdbRepository.GetProgramCardsByRelationAndPublishedAssets(ResourceType.Video.ToString(), bundle.Urn).ToList();
                                                                }


                                                                // Repository results are materialised above, so this
                                                                // check and the filtering below read the same list.
                                                                if (!programCards.Any()) return;
                                                                // Cards without broadcasts are dropped before either
                                                                // selection below, because both read broadcast
                                                                // times.
                                                                var broadcastsProgramCards = programCards.Where(p => p.Broadcasts.Any());

                                                                // With no range, the newest card by the announced
                                                                // start of its first broadcast wins. With a range,
                                                                // the first card in repository order wins if any of
                                                                // its broadcasts starts within range[0] to range[1],
                                                                // both inclusive, comparing time of day only. A
                                                                // range of 06:00 to 09:00 matches a 07:30 broadcast
                                                                // on any day. range[0] must not be later than
                                                                // range[1] for anything to match.
                                                                var programCard = m.AnnouncedBroadcastRange == null
                                                                                      ? broadcastsProgramCards.OrderByDescending(
                                                                                          p => p.Broadcasts.First().
                                                                                                   AnnouncedStartTime).
                                                                                            FirstOrDefault()
                                                                                      : broadcastsProgramCards.Where(
                                                                                          pr => pr.Broadcasts.Any() &&
                                                                                                pr.Broadcasts.Any(
                                                                                                    bc =>
                                                                                                    bc.AnnouncedStartTime
                                                                                                    .TimeOfDay >= m.
                                                                                                                      AnnouncedBroadcastRange
                                                                                                                      [0].
                                                                                                                      TimeOfDay
                                                                                                                  &&
                                                                                                    bc.AnnouncedStartTime
                                                                                                    .TimeOfDay <= m.
                                                                                                                      AnnouncedBroadcastRange
                                                                                                                      [1]
                                                                                                                      .
                                                                                                                      TimeOfDay))
                                                                                            .FirstOrDefault();

                                                                if (programCard == null) return;

                                                                var mapableProgramCard = Mapper.Map<MapableProgramCard>(programCard);
                                                                // The VideoResource kind makes the resource URI the
                                                                // expanded-slug path, not an asset Uri.
                                                                mapableProgramCard.Kind = AssetType.VideoResource.ToString("G");

                                                                var videoNews = Mapper.Map<ProgramEpisode>(mapableProgramCard);

                                                                if (videoNews == null) return;

                                                                // Configuration title first, otherwise the bundle
                                                                // title. The card's own title is always replaced.
                                                                videoNews.Title = m.AlternateTitle ?? bundle.Title;
                                                                // Unlike the other series methods, the bundle image
                                                                // always replaces the card image here, and it
                                                                // becomes an empty string when the bundle has no
                                                                // image asset.
                                                                videoNews.ImageUrl = bundle.Assets == null || bundle.Assets.FirstOrDefault(
                                                                                         a =>
                                                                                         EnumHelpers.ParseAssetType(a.Kind) ==
                                                                                         AssetType.Image) == null ?
                                                                                     string.Empty :
                                                                                     bundle.Assets.First(
                                                                                         a =>
                                                                                         EnumHelpers.ParseAssetType(a.Kind) == AssetType.Image).Uri;
                                                                videoNews.ProgramSeriesSlug = bundle.Slug;
                                                                videoNews.ProgramSeriesUrn = bundle.Urn;
                                                                // The position is copied onto the episode because
                                                                // the bag loses insertion order and the final sort
                                                                // needs it.
                                                                videoNews.Position = m.Position;

                                                                videoNewsItems.Add(videoNews);
                                                            });

            // Positions ascending. Positions that produced no episode are simply absent.
            return videoNewsItems.OrderBy(v => v.Position).ToList();
        }

        public List<ProgramEpisode> GetLatestEpisodeInProgramSeries(List<string> slugs, AssetType assetType,
                                                                    TitleFrom titleFrom)
        {
            // Null or empty input returns null, while valid slugs with no bundles found return an
            // empty list below.
            if (slugs == null || !slugs.Any())
                return null;

            var bundleBag = new ConcurrentBag<Bundle>();
            // One lookup per slug, keeping only the first bundle. The channel type follows
            // assetType. A duplicated slug yields two bundles and so two episodes.
            Parallel.ForEach(slugs, n => bundleBag.Add(_psdbRepository.GetBundleFromSlug(n, true, assetType.AssetTypeToChannelType()).FirstOrDefault()));

            var bundles = bundleBag.ToList();

            // Bundles could be null if some or all of them is removed in psdb.
            // When this happens we just remove the null item(s) from the list, so its not included in the search.
            bundles.RemoveAll(item => item == null);
            if (!bundles.Any()) return new List<ProgramEpisode>();
            
            var videoNewsItems = new ConcurrentBag<ProgramEpisode>();
            Parallel.ForEach(bundles, b =>
            {
                // All cards related to the bundle urn with published assets of the requested kind.
                // The newest one is picked below.
                var programCards = _psdbRepository.GetProgramCardsByRelationAndPublishedAssets(assetType.ToString("G"),
                                                                                               b.Urn);

                if (programCards == null || !programCards.Any()) return;

                // Only cards with at least one broadcast can be ordered by broadcast time.
                var programCardsWithBroadcast = programCards.Where(p => p.Broadcasts.Any());

                // Ordered by the first broadcast's announced start, not the primary-channel time
                // that later fills BroadcastTime.
                var programCard = programCardsWithBroadcast.OrderByDescending(p => p.Broadcasts.First().AnnouncedStartTime).FirstOrDefault();
                if (programCard == null) return;

                var mapableProgramCard = Mapper.Map<MapableProgramCard>(programCard);
                // Kind sets MediaType and the image and resource choice in the second map, as in
                // the other series methods.
                mapableProgramCard.Kind = assetType.ToString("G");

                var videoNews = Mapper.Map<ProgramEpisode>(mapableProgramCard);

                if (videoNews == null) return;

                // Same bundle-image fallback as GetLatestEpisodeByGenre: the card image is kept
                // unless it is null or empty.
                if (string.IsNullOrEmpty(videoNews.ImageUrl))
                {
                    // Use Bundle Image
                    videoNews.ImageUrl = b.Assets == null || b.Assets.FirstOrDefault(
                                             a => EnumHelpers.ParseAssetType(a.Kind) == AssetType.Image) ==
                                         null
                                             ? string.Empty
                                             : b.Assets.First(
                                                 a =>
                                                 EnumHelpers.ParseAssetType(a.Kind) ==
                                                 AssetType.Image).
                                                   Uri;
                }

                // With TitleFrom.Bundle the series title replaces the card title. Any other value
                // keeps the card title.
                if (titleFrom == TitleFrom.Bundle)
                {
                    // Use bundletitle 
                    videoNews.Title = b.Title;

                }
                videoNewsItems.Add(videoNews);
            });
            // Newest first. Episodes whose BroadcastTime is null, because no broadcast was on the
            // primary channel, sort last.
            return videoNewsItems.OrderByDescending(v => v.BroadcastTime).ToList();
        }

        /// <summary>
        /// Return a collection of episodes sorted by Program series
        /// </summary>
        public Dictionary<ProgramSeries, List<ProgramEpisode>> GetMostRecentEpisodesInProgramSeries(Dictionary<string, string> configurations, AssetType assetType, int limit, int offset)
        {
            // Keys are bundle slugs. Values are optional title overrides, where an empty value
            // keeps the bundle title.
            if (configurations == null || !configurations.Any())
                return null;

            var bundleBag = new ConcurrentBag<Bundle>();
            // Configuration values play no part in the lookup. Only the keys are queried, and only
            // the first bundle per slug is kept.
            Parallel.ForEach(configurations.Keys, n => bundleBag.Add(_psdbRepository.GetBundleFromSlug(n, true, assetType.AssetTypeToChannelType()).FirstOrDefault()));

            var bundles = bundleBag.ToList();

            // Bundles could be null if some or all of them is removed in psdb.
            // When this happens we just remove the null item(s) from the list, so its not include in the search.
            bundles.RemoveAll(item => item == null);
            // When no bundles exist, the result holds one entry: a blank ProgramSeries paired with
            // an empty list. It is never an empty dictionary.
            if (!bundles.Any()) return new Dictionary<ProgramSeries, List<ProgramEpisode>> { { new ProgramSeries(), new List<ProgramEpisode>() } };

            // We Use concurrentDictionary<t> to "bag" the entries after factorization.
            // ConcurrentBag doesn't preserve the order at enumerating and synchronizes access to the elements, which we need.
            // ConcurrentDictonary shouldn't have low lock contention and therefore the performance penalty from using locks should be minimal compared to using the standard dictionary.
            var newsCollections = new ConcurrentDictionary<ProgramSeries, List<ProgramEpisode>>();
            Parallel.ForEach(bundles, b =>
            {
                // offset and limit are passed straight through, so each series carries at most the
                // page the repository returns.
                var programCards = _psdbRepository.GetLatestProgramCardsFromBundle(b.Slug,
                                                                                              assetType.ToString("G"),
                                                                                              offset,
                                                                                              limit,
                                                                                              true);
                
                if (programCards == null || !programCards.Any()) return;

                // Cards without broadcasts are removed before ordering, so a series can end up
                // with fewer episodes than limit.
                var programCardsWithBroadcast = programCards.Where(p => p.Broadcasts.Any());
                var newProgramCards = programCardsWithBroadcast.OrderByDescending(p => p.Broadcasts.First().AnnouncedStartTime).ToList();

                var mapableProgramCards = Mapper.Map<List<MapableProgramCard>>(newProgramCards);
                foreach (var programCard in mapableProgramCards)
                {
                    // Every card in the list gets the same Kind before the second map, as in the
                    // single-card methods.
                    programCard.Kind = assetType.ToString("G");
                }

                var videoNewsList = Mapper.Map<List<ProgramEpisode>>(mapableProgramCards);

                // A series with no mapped episodes is left out entirely, not added with an empty
                // list.
                if (videoNewsList == null || !videoNewsList.Any()) return;

                foreach (var videoNews in videoNewsList)
                {
                    // Each episode without its own image takes the bundle's first image asset, or
                    // an empty string.
                    if (string.IsNullOrEmpty(videoNews.ImageUrl))
                    {
                        // Use Bundle Image
                        videoNews.ImageUrl = b.Assets == null || b.Assets.FirstOrDefault(
                                                 a =>
                                                 EnumHelpers.ParseAssetType(a.Kind) == AssetType.Image) == null
                                                 ? string.Empty
                                                 : b.Assets.First(
                                                     a =>
                                                     EnumHelpers.ParseAssetType(a.Kind) ==
                                                     AssetType.Image).Uri;
                    }
                }

                var programSerie = Mapper.Map<ProgramSeries>(b);

                // The bundle's slug must be one of the configuration keys exactly, or this indexer
                // throws KeyNotFoundException.
                if (!string.IsNullOrEmpty(configurations[programSerie.Slug]))
                    programSerie.Title = configurations[programSerie.Slug];
                
                // The series object is the dictionary key, and the join below reads its Slug to
                // match it back to a configuration.
                newsCollections.TryAdd(programSerie, videoNewsList);
            });

            // Walks the configuration keys in turn and pairs each with the collected series whose
            // slug equals it. Keys whose series produced no episodes drop out.
            return configurations.Keys.Join(newsCollections, conf => conf, col => col.Key.Slug, (conf, col) => col).ToDictionary(d => d.Key, d => d.Value);
        }

        public RadioNews GetLatestRadioNews(string appSettingsForNational, string appSettingsForRegional)
        {
            // Uses the local clock, so the three-day window ends at the current server time.
            return GetLatestRadioNewsByDate(appSettingsForNational, appSettingsForRegional, DateTime.Now);
        }

        public RadioNews GetLatestRadioNewsByDate(string appSettingsForNational, string appSettingsForRegional, DateTime date)
        {
            if(string.IsNullOrEmpty(appSettingsForNational))
                throw new ArgumentNullException("appSettingsForNational");

            if (string.IsNullOrEmpty(appSettingsForRegional))
                throw new ArgumentNullException("appSettingsForRegional");

            // Looks up a configuration by a fixed name. Its ChannelsAndNews entries decide which
            // channels and series are queried.
            var configuration = _psdbRepository.GetRadioLocalNewsConfiguration("RADIOLocalNews");

            if (configuration.ChannelsAndNews == null)
                throw new NullReferenceException("configuration.ChannelsAndNews is null");

            var radioNewsItems = new ConcurrentBag<ProgramEpisode>();
            // One query per channel entry, for audio cards on that channel related to the series
            // slug from three days before date up to date. Only the first card returned is kept.
            Parallel.ForEach(configuration.ChannelsAndNews, c =>
                {
                    var programCards =
                        _psdbRepository.ProgramsByBroadcastChannelAndRelationslug(c.PrimaryChannel,
                                                                                  c.ProgramSeriesSlug,
                                                                                  ResourceType.AudioResource,
                                                                                  date.AddDays(-3),
                                                                                  date,
                                                                                  1);

                    if (programCards == null || !programCards.Any()) return;

                    var programCard = programCards.FirstOrDefault();
                    if (programCard == null) return;

                    var mapableProgramCard = Mapper.Map<MapableProgramCard>(programCard);
                    mapableProgramCard.Kind = AssetType.AudioResource.ToString("G");
                    // Setting PrimaryChannel to the configured channel makes MapChannelName and
                    // MapBroadcastTime pick the broadcast on that channel, whatever the card's own
                    // primary channel is.
                    mapableProgramCard.PrimaryChannel = c.PrimaryChannel;

                    var radioNews = Mapper.Map<ProgramEpisode>(mapableProgramCard);

                    radioNewsItems.Add(radioNews);
                });

            // Beginning: GEOGRAPHICAL radio national and regional news for GEOGRAPHICAL programs
            // The way these programs are build up is that there is a configuration file with
            // a channel name as well as a bundle urn for the desired channel + bundle.
            // Since there are planned to be 17 configuration-files with info about each local radio station,
            // they have each their own configuration file and only ONE bundle per bundle file!
            // Before it was meant to be ONE configuration file, with many bundles, but this HAD to be very static
            // and it was decided to solve it with one bundle per configuration file instead.           
            var configItemsNational = RadioNewsHelper.GetConfigItemsFor(appSettingsForNational);
            // National and regional results are each built from their own list made from the same
            // bag, although the episode objects in both lists are shared. GetBundleImage is handed
            // over as the image lookup.
            var radioNationalNews = RadioNewsHelper.ApplyRadioNewsConfigSettings(radioNewsItems.ToList(),
                                                                                 configItemsNational,
                                                                                 GetBundleImage);

            // The regional settings are applied the same way as the national ones, to the full set
            // of collected episodes.
            var configItemsRegional = RadioNewsHelper.GetConfigItemsFor(appSettingsForRegional);
            var radioRegionalNews = RadioNewsHelper.ApplyRadioNewsConfigSettings(radioNewsItems.ToList(),
                                                                                 configItemsRegional,
                                                                                 GetBundleImage);

            return new RadioNews(radioNationalNews, radioRegionalNews);
        }

        public List<string> GetProgamCardsByBundleSlug(string bundleSlug, int? limit, int? offset)
        {
            // Returns only the slugs, in repository order. Null limit and offset are passed
            // through as given.
            var programCards = _psdbRepository.GetProgramCardByBundleSlug(bundleSlug, limit, offset).Select(a => a.Slug);

            return programCards.ToList();
        }


        private string GetBundleImage(string fileName, string seriesUrn)
        {
            var imgurl = string.Empty;
            // A missing bundle gives an empty string, as does a bundle without an image asset.
            var bundle = _psdbRepository.GetBundleFromBundleUrn(seriesUrn);
            if (bundle != null)
            {
                var image = bundle.Assets.FirstOrDefault(x => EnumHelpers.ParseAssetType(x.Kind) == AssetType.Image);
                imgurl = image != null ? image.Uri : string.Empty;
            }

            return imgurl;
        }

        private ProgramEpisode MapProgramDataToProgramEpisode(ProgramData programData)
        {
            if (programData == null)
                throw new ArgumentNullException("programData", "ProgramData cannot be null");

            // Only an exact match with the AudioResource name gives Radio. Any other or null
            // MediaType gives Tv.
            var mediaType = programData.MediaType == ResourceType.AudioResource.ToString() ? MediaType.Radio : MediaType.Tv;

            // Only these fields are copied. Urn, ResourceHandlerUri and the other members keep
            // their defaults.
            var programEpisode = new ProgramEpisode
            {
                Title = programData.Title,
                Slug = programData.Slug,
                ImageUrl = programData.ImageUrl,
                ProgramSeriesSlug = programData.ProgramSeriesSlug,
                BroadcastTime = programData.BroadcastTime,
                MediaType = mediaType
            };

            return programEpisode;
        }

        /// <summary>
        /// Gets the latest hourly news by channel
        /// </summary>
        /// <param name="channel">The channel to query for</param>
        /// <param name="excludedBundleSlugs">A list of bundle-slugs that should be excluded from the fetched list</param>
        public List<ProgramEpisode> GetHourlyNews(string channel, List<string> excludedBundleSlugs)
        {
            // The check runs at the call, since this method is not an iterator.
            if (string.IsNullOrEmpty(channel))
                throw new ArgumentNullException("channel", "channel cannot be null or empty!");

            // Only the first relation's slug is checked. A card whose excluded bundle is a later
            // relation stays in, and cards with no relations always stay in.
            var programCards = _psdbRepository.GetHourlyNews(channel)
                                              .Where(n => !n.Relations.Any() || !excludedBundleSlugs.Contains(n.Relations.FirstOrDefault().Slug));

            // Uses the direct ProgramCard to ProgramEpisode map, so the image comes from an
            // "Image" asset, the resource URI from the slug and the time from
            // PrimaryBroadcastStartTime. The lazy filter above runs here.
            return Mapper.Map<List<ProgramEpisode>>(programCards);
        }
    }
}

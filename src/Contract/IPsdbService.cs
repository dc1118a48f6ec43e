/*
 * Declares the episode lookup contract: callers pass slugs, a genre, a channel, a date or
 * configuration names, and get back program episodes, episodes grouped by series, radio news or
 * plain strings. Several methods take an AssetType to choose between image, video and audio
 * resources, and one takes a TitleFrom to choose where episode titles come from.
 */
using System;
using System.Collections.Generic;
using EVVEVAN.Redesign.PsdbService.Service.Model;

namespace EVVEVAN.Redesign.PsdbService.Service.Contract
{
	public interface IPsdbService
	{
		IEnumerable<ProgramEpisode> GetTvSpots(string tvSpotListSlug);
        IEnumerable<ProgramEpisode> GetRadioSpots(string radioSpotListSlug);
        IEnumerable<ProgramEpisode> GetTvRadioSpots(string tvRadioSpotListSlug);
        IEnumerable<ProgramEpisode>  GetLatestEpisodeByGenre(string genre, AssetType assetType, int limit);
        List<ProgramEpisode> GetCurrentLatestEpisodeInProgramSeriesForTv(string configurationFileName);
        List<ProgramEpisode> GetLatestEpisodeInProgramSeriesForTv(DateTime date, string configurationFileName);
        List<ProgramEpisode> GetLatestEpisodeInProgramSeries(List<string> slugs, AssetType assetType, TitleFrom titleFrom);
	    List<ProgramEpisode> GetHourlyNews(string channel, List<string> excludedBundleSlugs);
        Dictionary<ProgramSeries, List<ProgramEpisode>> GetMostRecentEpisodesInProgramSeries(Dictionary<string, string> configurations, AssetType assetType, int limit, int offset);
        RadioNews GetLatestRadioNews(string appSettingsForNational, string appSettingsForRegional);
        /// <summary>
        /// Takes the same inputs as GetLatestRadioNews plus a date, which the other method lacks.
        /// </summary>
        RadioNews GetLatestRadioNewsByDate(string appSettingsForNational, string appSettingsForRegional, DateTime date);
        List<String> GetProgamCardsByBundleSlug(string bundleSlug, int? limit, int? offset);
	}
}

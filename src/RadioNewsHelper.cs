/*
 * Parses comma-separated channel|title|image settings into ConfigItem records and uses them to
 * pick one episode per configured channel, overriding its title and image URL.
 * ApplyRadioNewsConfigSettings walks the items in order, so its result follows the order of the
 * settings, and it also removes the picked series from the caller's list. The new image URL is
 * built by a function that the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVEVAN.Redesign.PsdbService.Service.Model;

namespace EVVEVAN.Redesign.PsdbService.Service
{
    internal class RadioNewsHelper
    {
        internal class ConfigItem
        {
            public string Channel { get; private set; }
            public string Title { get; private set; }
            public string Image { get; private set; }

            public ConfigItem(string channel, string title, string image)
            {
                Channel = channel;
                Title = title;
                Image = image;
            }
        }

        internal static IEnumerable<ConfigItem> GetConfigItemsFor(string appConfig)
        {
            // Null or empty input throws; every comma-separated entry needs at least three
            // pipe-separated parts or indexing throws, so "P1|News|img" yields channel P1, title
            // News and image img.
            if(string.IsNullOrEmpty(appConfig)) throw new ArgumentNullException("appConfig");
            
            var configStrings = appConfig.Split(',').ToList();
            var configItems = new List<ConfigItem>();

            configStrings.ForEach(x =>
            {
                var item = x.Split('|');
                configItems.Add(new ConfigItem(item[0], item[1], item[2]));
            });

            return configItems;
        }

        internal static IEnumerable<ProgramEpisode> ApplyRadioNewsConfigSettings(List<ProgramEpisode> programEpisodes, IEnumerable<ConfigItem> configItems, Func<string, string, string> func)
        {
            var radioProgramEpisodes = new List<ProgramEpisode>();

            foreach (var configItem in configItems)
            {
                // Only the first episode on a channel is used; a channel with no matching episode
                // adds nothing.
                var programEpisode = programEpisodes.FirstOrDefault(x => x.ChannelName == configItem.Channel);

                if (programEpisode != null)
                {
                    SetCorrectProgramEpisodeImageUrl(configItem, programEpisode, func);
                    SetCorrectProgramEpisodeTitle(configItem, programEpisode);
                
                    radioProgramEpisodes.Add(programEpisode);
                }   
            }
            
            // Changes the input list: every episode sharing a series slug with a picked one is
            // dropped, not only the picked instances.
            programEpisodes.RemoveAll(x => radioProgramEpisodes.Select(y => y.ProgramSeriesSlug).Contains(x.ProgramSeriesSlug));

            return radioProgramEpisodes;
        }

        internal static void SetCorrectProgramEpisodeImageUrl(ConfigItem configItem, ProgramEpisode programEpisode, Func<string, string, string> func)
        {
            if(programEpisode == null) return;
            // An empty image part keeps the current URL; otherwise func receives the image part
            // and the series URN.
            if (string.IsNullOrEmpty(configItem.Image)) return;

            programEpisode.ImageUrl = func.Invoke(configItem.Image, programEpisode.ProgramSeriesUrn);
        }

        internal static void SetCorrectProgramEpisodeTitle(ConfigItem configItem, ProgramEpisode programEpisode)
        {
            if (programEpisode == null) return;
            if (string.IsNullOrEmpty(configItem.Title)) return;

            programEpisode.Title = configItem.Title;
        }
    }
}

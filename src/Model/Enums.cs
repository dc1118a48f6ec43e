/*
 * Enumerates the asset kinds, media kinds and title sources used by the episode service contract.
 */
using System.ComponentModel;

namespace EVVEVAN.Redesign.PsdbService.Service.Model
{
    public enum AssetType
    {
        Image,
        VideoResource,
        AudioResource
    }

    public enum MediaType
    {
        /// <summary>
        /// Each Description text equals the name of the matching AssetType member.
        /// </summary>
        [Description("VideoResource")]
        Tv,
        [Description("AudioResource")]
        Radio
    }

    public enum TitleFrom
    {
        ProgramCard,
        Bundle
    }
}

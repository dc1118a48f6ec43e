/*
 * Checks the service's UTC-to-local time conversion and the enum helpers that translate between
 * media types, asset kinds and channel types.
 */
using System;
using EVVEVAN.Common.LinqToMU.Models;
using EVVEVAN.Redesign.PsdbService.Service.Helpers;
using EVVEVAN.Redesign.PsdbService.Service.Model;
using Xunit;

namespace EVVEVAN.Redesign.PsdbService.Service.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ToLocalFollowsRomanceStandardTimeInWinterAndSummer()
        {
            // Noon UTC becomes 13:00 in January and 14:00 in July. That is one hour ahead in
            // winter and two hours ahead once daylight saving applies.
            Assert.Equal(new DateTime(2026, 1, 15, 13, 0, 0), TimeConverter.ToLocal(new DateTime(2026, 1, 15, 12, 0, 0, DateTimeKind.Utc)));
            Assert.Equal(new DateTime(2026, 7, 15, 14, 0, 0), TimeConverter.ToLocal(new DateTime(2026, 7, 15, 12, 0, 0, DateTimeKind.Utc)));
        }

        [Fact]
        public void EnumHelpersTranslateBetweenMediaAssetAndChannelTypes()
        {
            // Radio maps to "AudioResource" in both directions, and "VideoResource" maps back to
            // Tv.
            Assert.Equal("AudioResource", EnumHelpers.Description(MediaType.Radio));
            Assert.Equal(MediaType.Tv, EnumHelpers.GetEnumValueFromDescription<MediaType>("VideoResource"));
            Assert.True(EnumHelpers.AssetMediaTypesMatch("AudioResource", MediaType.Radio));
            Assert.Equal(AssetType.AudioResource, EnumHelpers.MediaToAssetType(MediaType.Radio));
            Assert.Equal(ChannelType.Radio, AssetType.AudioResource.AssetTypeToChannelType());
            Assert.Equal(ChannelType.Tv, AssetType.VideoResource.AssetTypeToChannelType());
            Assert.Equal(AssetType.Image, EnumHelpers.ParseAssetType("Image"));
            // "Image" is the description of no MediaType. Assert.Throws<Exception> passes only if
            // the exception's type is exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => EnumHelpers.GetEnumValueFromDescription<MediaType>("Image"));
        }
    }
}

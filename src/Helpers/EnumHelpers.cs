/*
 * Converts enum values to and from the text of their Description attributes, and uses that text to
 * map media types onto asset and channel types.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using EVVEVAN.Common.LinqToMU.Models;
using EVVEVAN.Redesign.PsdbService.Service.Model;

namespace EVVEVAN.Redesign.PsdbService.Service.Helpers
{
	public static class EnumHelpers
	{
		 /// <summary>
		 /// Returns the first Description text on the value's field, or an empty string if it has
		 /// none.
		 /// </summary>
		 public static string Description(Enum value)
		 {
			 FieldInfo fi = value.GetType().GetField(value.ToString());

			 var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

			 if (attributes.Length > 0)
			 {
				 return attributes[0].Description;
			 }

			 return "";
		 }

		 /// <summary>
		 /// Returns the first field of T whose Description equals the text exactly, parsed from its
		 /// name; throws if none match.
		 /// </summary>
		 public static T GetEnumValueFromDescription<T>(string description)
		 {
			 foreach(var field in typeof(T).GetFields())
			 {
				 var attribute = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
				 
				 if( attribute != null && attribute.Length > 0)
				 {
					 if (attribute[0].Description == description)
						 return (T)Enum.Parse(typeof(T), field.Name);
				 }
			 }
			 throw new Exception("Not found");
		 }

		public static bool AssetMediaTypesMatch(string assetType, MediaType mediaType)
		{
			return assetType == EnumHelpers.Description(mediaType);
		}

		public static AssetType MediaToAssetType(MediaType mediaType)
		{
			// The media type's description must name an AssetType member, or Enum.Parse throws.
			return (AssetType)Enum.Parse(typeof(AssetType), EnumHelpers.Description(mediaType));
		}

		public static ChannelType AssetTypeToChannelType(this AssetType assetType)
		{
			if(assetType == AssetType.AudioResource)
				return ChannelType.Radio;

			return ChannelType.Tv;
		}

		public static AssetType ParseAssetType(string assetType)
		{
			return (AssetType)Enum.Parse(typeof(AssetType), assetType);
		}
	}
}

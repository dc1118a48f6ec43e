/*
 * Holds the data for one program episode: identifiers, titles and text, image and resource links,
 * media type, channel and an optional broadcast time, plus a formatted form of that time for
 * display.
 */
using System;

namespace EVVEVAN.Redesign.PsdbService.Service.Model
{
	public class ProgramEpisode
	{
		private int _position;
		private string _title;
		private string _description;
		private string _slug;
		private string _programSeriesSlug;
		private string _imageUrl;
		private MediaType _mediaType;
		private string _programSeriesUrn;
		private string _channelName;
		private string _urn;
		/// <summary>
		/// Null when the broadcast time is unknown; FormattedBroadcastTime then returns null.
		/// </summary>
		private DateTime? _broadcastTime;
		private string _resourceHandlerUri;

		public int Position
		{
			get { return _position; }
			set { _position = value; }
		}

		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public string Slug
		{
			get { return _slug; }
			set { _slug = value; }
		}

		public string ProgramSeriesSlug
		{
			get { return _programSeriesSlug; }
			set { _programSeriesSlug = value; }
		}

		public string ImageUrl
		{
			get { return _imageUrl; }
			set { _imageUrl = value; }
		}

		public MediaType MediaType
		{
			get { return _mediaType; }
			set { _mediaType = value; }
		}

		public string ProgramSeriesUrn
		{
			get { return _programSeriesUrn;	}
			set { _programSeriesUrn = value;}
		}

		public string ChannelName
		{
			get { return _channelName; }
			set { _channelName = value; }
		}

		public string Urn
		{
			get { return _urn; }
			set { _urn = value; }
		}

		public DateTime? BroadcastTime
		{
			get { return _broadcastTime; }
			set { _broadcastTime = value; }
		}

		public string ResourceHandlerUri
		{
			get { return _resourceHandlerUri; }
			set { _resourceHandlerUri = value; }
		}

		/// <summary>
		/// Formats with the current culture as a two-digit day, a dot, the abbreviated month name,
		/// a dot and a four-digit year; returns null rather than an empty string when there is no
		/// broadcast time.
		/// </summary>
		public string FormattedBroadcastTime
		{
			get
			{
				if (BroadcastTime.HasValue)
					return string.Format("{0:dd. MMM. yyyy}", BroadcastTime);

				return null;
			}
		}
	}
}

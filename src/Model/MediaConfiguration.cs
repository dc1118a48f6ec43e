/*
 * Holds one parsed configuration entry: a position, optional start and end times, optional titles
 * and slug, and an optional announced broadcast range.
 */
using System;
using System.Collections.Generic;

namespace EVVEVAN.Redesign.PsdbService.Service.Model
{
	public class MediaConfiguration
	{
		private DateTime? _start;
		private DateTime? _end;
		private int _position;
		private string _slug;
		private string _alternateTitle;
		private string _filterTitle;
		/// <summary>
		/// The service fills it with two values, start then end; it stays null otherwise.
		/// </summary>
		private List<DateTime> _announcedBroadcastRange;

		/// <summary>
		/// Start and End begin as null, marking that no time was given.
		/// </summary>
		public MediaConfiguration()
		{
			Start = null;
			End = null;
		}

		public DateTime? Start
		{
			get { return _start; }
			set { _start = value; }
		}

		public DateTime? End
		{
			get { return _end; }
			set { _end = value; }
		}

		public int Position
		{
			get { return _position; }
			set { _position = value; }
		}

		public string Slug
		{
			get { return _slug; }
			set { _slug = value; }
		}

		public string AlternateTitle
		{
			get { return _alternateTitle; }
			set { _alternateTitle = value; }
		}

		public string FilterTitle
		{
			get { return _filterTitle; }
			set { _filterTitle = value; }
		}

		public List<DateTime> AnnouncedBroadcastRange
		{
			get { return _announcedBroadcastRange; }
			set { _announcedBroadcastRange = value; } 
		}
	}
}

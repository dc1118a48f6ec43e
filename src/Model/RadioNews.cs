/*
 * Pairs the national and regional radio news episode lists, fixed at construction since the
 * setters are private.
 */
using System;
using System.Collections.Generic;

namespace EVVEVAN.Redesign.PsdbService.Service.Model
{
    public class RadioNews
    {
		 private IEnumerable<ProgramEpisode> _nationalRadioNews;

		 public IEnumerable<ProgramEpisode> NationalRadioNews
		 {
			 get { return _nationalRadioNews; }
			 private set { _nationalRadioNews = value; }
		 }

		 private IEnumerable<ProgramEpisode> _regionalRadioNews;

		 public IEnumerable<ProgramEpisode> RegionalRadioNews
		 {
			 get { return _regionalRadioNews; }
			 private set { _regionalRadioNews = value; }
		 }


		 /// <summary>
		 /// Both sequences are required but may be empty; they are stored as given, so a lazy
		 /// sequence is re-run on each enumeration by the caller.
		 /// </summary>
		 public RadioNews(IEnumerable<ProgramEpisode> nationalRadioNews, IEnumerable<ProgramEpisode> regionalRadioNews )
		 {
			 if (nationalRadioNews == null) throw new ArgumentNullException("nationalRadioNews");
			 if (regionalRadioNews == null ) throw new ArgumentNullException("regionalRadioNews");

			 NationalRadioNews = nationalRadioNews;
			 RegionalRadioNews = regionalRadioNews;
		 }
	 }
}

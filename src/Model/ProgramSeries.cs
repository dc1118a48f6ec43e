/*
 * Holds a program series' Title, Slug, Urn, image link and site link as plain settable properties
 * with no checks, so each starts as null until assigned.
 */
using EVVEVAN.Redesign.PsdbService.Service.Helpers;

namespace EVVEVAN.Redesign.PsdbService.Service.Model
{
    public class ProgramSeries
    {
        private string _title;
		 private string _slug;
		 private string _urn;
		 private string _seriesImageUrl;
		 private string _siteUrl;

		 public string Title
		 {
			 get { return _title; }
			 set { _title = value; }
		 }

		 public string Slug
		 {
			 get { return _slug; }
			 set { _slug = value; }
		 }

		 public string Urn
		 {
			 get { return _urn; }
			 set { _urn = value; }
		 }

		 public string SeriesImageUrl
		 {
			 get { return _seriesImageUrl; }
			 set { _seriesImageUrl = value; }
		 }

		 public string SiteUrl
		 {
			 get { return _siteUrl; }
			 set { _siteUrl = value; }
		 }
    }
}

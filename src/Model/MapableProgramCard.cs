using EVVEVAN.Common.LinqToMU.Models;

namespace EVVEVAN.Redesign.PsdbService.Service.Model
{
	/// <summary>
	/// A program card with the asset kind that the episode map reads to choose the image, the
	/// resource URI and the media type.
	/// </summary>
	public class MapableProgramCard : ProgramCard
	{
		private string _kind;

		public string Kind
		{
			get { return _kind; }
			set { _kind = value; }
		}
	}
}

/*
 * Holds six public string fields, each set as given from the constructor arguments.
 */
namespace TalvoBex
{
	public class ZoneInfo
	{
		public string cc;
		public string offset;
		public string region;
		public string zone;
		public string link;
		public string winid;

		public ZoneInfo(string arg_cc, string arg_offset, string arg_region, string arg_zone, string arg_link, string arg_winid)
		{
			this.cc = arg_cc;
			this.offset = arg_offset;
			this.region = arg_region;
			this.zone = arg_zone;
			this.link = arg_link;
			this.winid = arg_winid;
		}

		/// <summary>
		/// The five-argument form leaves winid null; callers that need it must use the six-argument
		/// constructor.
		/// </summary>
		public ZoneInfo(string arg_cc, string arg_offset, string arg_region, string arg_zone, string arg_link)
		{
			this.cc = arg_cc;
			this.offset = arg_offset;
			this.region = arg_region;
			this.zone = arg_zone;
			this.link = arg_link;
			this.winid = null;
		}
	}
}

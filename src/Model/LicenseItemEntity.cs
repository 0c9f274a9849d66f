/*
 * Base for the model records, holding a settable Name.
 */
using WelmeLio.Core.Collections.Interfaces;

namespace LicenceTool.Engine.Model
{
	public abstract class LicenseItemEntity : INamedItem
	{
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}
		private string _name;
	}
}

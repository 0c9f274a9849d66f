/*
 * A licence file found for a product: its ID and full path, with Name taken from the licence's
 * ToString.
 */
using System;

namespace LicenceTool.Engine.Model
{
	public class LicenseRefEntity : LicenseItemEntity
	{
		public Guid LicenseID
		{
			get { return _licenseId; }
			set { _licenseId = value; }
		}
		private Guid _licenseId;
		public string Path
		{
			get { return _path; }
			set { _path = value; }
		}
		private string _path;
	}
}
